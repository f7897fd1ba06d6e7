using VeltaLio.Application.Communication.Messages;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Diagnostics;
using VeltaLio.Net;
using VeltaLio.Windows.Net.Pipes;
using VeltaLio.WPF.WindowsClient.Helper;
using VeltaLio.WPF.WindowsClient.Model;
using VeltaLio.WPF.WindowsClient.View;
using System;
using System.Windows;
using System.Windows.Interop;

namespace VeltaLio.WPF.WindowsClient
{
    /// <summary>
    /// The client's window: the chat, with the troubleshoot, privacy, about and proxy views shown
    /// over it. It connects to the agent's presentation pipe and hands what the agent sends to the
    /// views and models that handle it.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // First used here, on the UI thread, so the model raises its changes on this thread.
            DataContext = DeviceStateModel.Instance;
            AgentIPCClient.Connected += AgentIPCClient_Connected;
            Loaded += async (sender, e) => await AgentIPCClient.Start();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // A second launch posts App.AppWindowInstance to all windows (App.Main), and this
            // copy comes to the front.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == App.AppWindowInstance)
            {
                ShowToFront();
                handled = true;
            }
            return IntPtr.Zero;
        }

        private void ShowToFront()
        {
            Show();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        /// <summary>
        /// Raised for each new pipe client, also after a reconnect; the agent's state is read
        /// again each time.
        /// </summary>
        private async void AgentIPCClient_Connected(object sender, EventArgs e)
        {
            try
            {
                var pipeClient = (WindowsPipeClient)sender;
                pipeClient.Received += PipeClient_Received;
                var reply = await pipeClient.SendWaitAsync(new JMessage { Action = "device.masterdata" }, 30000);
                var masterData = reply?.GetData<ViewModel>();
                if (masterData != null)
                {
                    await Dispatcher.BeginInvoke(new Action(() => ApplyMasterData(masterData)));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(MainWindow), nameof(AgentIPCClient_Connected), ex);
            }
        }

        /// <summary>
        /// Keeps what the views read: the device id (About), the mode and whether the privacy
        /// notice was accepted (Privacy), and a proxy prompt still waiting for an answer.
        /// </summary>
        private void ApplyMasterData(ViewModel masterData)
        {
            var state = DeviceStateModel.Instance;
            state.AltDeviceId = masterData.Device?.AlternateIdentifer;
            state.IsUnAttendedMode = masterData.IsUnAttendedMode;
            state.HasPrivacyPolicyShown = masterData.HasPrivacyPolicyShown;
            state.ShowProxy = masterData.ShowProxy;
            state.ProxyReferenceId = masterData.ProxyReferenceId;
            if (state.ShowProxy)
            {
                ShowProxy();
            }
        }

        private void PipeClient_Received(object sender, JMessage message)
        {
            // The views and models are changed on the UI thread.
            Dispatcher.BeginInvoke(new Action(() => ProcessMessage(message)));
        }

        private async void ProcessMessage(JMessage message)
        {
            try
            {
                switch (message.Action)
                {
                    case "launchui":
                        ShowToFront();
                        break;
                    case "closeui":
                        Close();
                        break;
                    case "view.ui.chat":
                        chatView.ProcessChatMessage(message.GetData<Message>());
                        break;
                    case "view.ui.participants":
                        ParticipantModel.Instance.UpdateParticipantsList(message.GetData<ParticipantsList>());
                        // The agent waits for this answer.
                        await AgentIPCClient.SendAsync(message.CreateResponse());
                        break;
                    case "view.ui.proxy":
                        // The agent's request carries no data; the agent's answer to the
                        // credentials sent below carries its status and is not a new prompt.
                        if (!message.HasData)
                        {
                            DeviceStateModel.Instance.ShowProxy = true;
                            DeviceStateModel.Instance.ProxyReferenceId = message.SequenceNumber;
                            ShowProxy();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(MainWindow), nameof(ProcessMessage), ex);
            }
        }

        private void ShowProxy()
        {
            var proxy = new View.Proxy();
            proxy.OK += Proxy_OK;
            proxy.Cancel += (sender, e) => CloseOverlay();
            ShowOverlay(proxy);
            ShowToFront();
        }

        /// <summary>
        /// Answers the agent's pending proxy request, matched by its sequence number.
        /// </summary>
        private async void Proxy_OK(object sender, ProxyAuthEventArgs e)
        {
            CloseOverlay();
            var response = new JMessage
            {
                Action = "view.ui.proxy",
                ReferenceSequenceNumber = DeviceStateModel.Instance.ProxyReferenceId
            };
            response.SetData(new ProxyCredential { UserName = e.UserName, Password = e.Password });
            DeviceStateModel.Instance.ShowProxy = false;
            await AgentIPCClient.SendAsync(response);
        }

        private void ButtonTroubleshoot_Click(object sender, RoutedEventArgs e)
        {
            var troubleshootView = TroubleshootView.Instance;
            troubleshootView.Close -= View_Close;
            troubleshootView.Close += View_Close;
            ShowOverlay(troubleshootView);
        }

        private void ButtonPrivacy_Click(object sender, RoutedEventArgs e)
        {
            // The view disposes itself when unloaded, so each showing gets a new one.
            var privacyPolicy = new PrivacyPolicy();
            privacyPolicy.ButtonClick += View_Close;
            ShowOverlay(privacyPolicy);
        }

        private void ButtonAbout_Click(object sender, RoutedEventArgs e)
        {
            var aboutPage = new AboutPage();
            aboutPage.Close += View_Close;
            ShowOverlay(aboutPage);
        }

        private void View_Close(object sender, EventArgs e)
        {
            CloseOverlay();
        }

        private void ShowOverlay(UIElement view)
        {
            overlay.Child = view;
            overlay.Visibility = Visibility.Visible;
        }

        private void CloseOverlay()
        {
            overlay.Child = null;
            overlay.Visibility = Visibility.Collapsed;
        }
    }
}
