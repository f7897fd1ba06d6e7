/*
 * Shows troubleshooting controls and talks to a background agent through AgentIPCClient, sending
 * JMessage requests and handling replies that carry the same Action string. On its first Loaded
 * event it asks for the log status. Replies arrive through the pipe client's Received event, are
 * moved onto the UI thread and are dispatched by Action in ProcessMessage. The collect-logs button
 * disables the controls until the export reply restores them, shows the file path and plays a
 * notification animation, and Dispose detaches every subscription the view made.
 */
using VeltaLio.Application.Communication.Models;
using VeltaLio.Net;
using LocalizationManager = VeltaLio.Application.Localization.InternationalizationManager;
using VeltaLio.WPF.WindowsClient.Helper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VeltaLio.WPF.WindowsClient.View
{
    /// <summary>
    /// Interaction logic for TroubleshootView.xaml
    /// </summary>
    public partial class TroubleshootView : UserControl, IDisposable
    {
        /// <summary>
        /// Loaded fires each time the control enters the visual tree, so this flag keeps the status
        /// request to the first load only.
        /// </summary>
        private bool flagOneTime;
        public event EventHandler Close;
        private bool disposed = false;
        private static TroubleshootView instance;
        public static TroubleshootView Instance { get { return instance ?? (instance = new TroubleshootView()); } }

        private TroubleshootView()
        {
            InitializeComponent();
            Loaded += TroubleshootView_Loaded;

            // The view is a singleton, so this check runs once; a pipe client that connects
            // later, also after a reconnect, is subscribed in AgentIPCClient_Connected.
            if (AgentIPCClient.PipeClient != null && AgentIPCClient.PipeClient.IsOpen)
            {
                AgentIPCClient.PipeClient.Received += PipeClient_Received;
            }
            AgentIPCClient.Connected += AgentIPCClient_Connected;
        }

        /// <summary>
        /// Subscribes to whichever PipeClient is current when the connection event fires, covering
        /// a client created after the constructor ran.
        /// </summary>
        private void AgentIPCClient_Connected(object sender, EventArgs e)
        {
            AgentIPCClient.PipeClient.Received += PipeClient_Received;
        }

        private async void TroubleshootView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!flagOneTime)
            {
                var jMessage = new JMessage() { Action = "view.getlogstatus" };
                jMessage.SetData(new LogStatus());
                await AgentIPCClient.SendAsync(jMessage);

                flagOneTime = true;
            }
        }

        /// <summary>
        /// Received may be raised off the UI thread; BeginInvoke queues the work on the view's
        /// dispatcher so controls can be touched, and the receiving thread does not wait for it.
        /// </summary>
        private void PipeClient_Received(object sender, JMessage data)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ProcessMessage(data);
            }));
        }

        /// <summary>
        /// Replies are matched by the same Action strings the requests use; any other action is
        /// ignored.
        /// </summary>
        private async void ProcessMessage(JMessage json)
        {

            switch (json.Action)
            {
                case "view.getlogstatus":
                    var logInfo = json.GetData<LogStatus>();
                    if (logInfo == null)
                    {
                        break;
                    }
                    // Changing IsChecked afterwards raises the toggle's Checked or Unchecked event
                    // when the value actually differs.
                    await LogHelper.EnableLogging(logInfo, false);
                    debugToggle.IsChecked =  logInfo.IsDebugEnabled;
                    break;
                // Re-enables the controls that ButtonCollectLogs_Click disabled, then builds the
                // text from the localized message, a newline and the quoted file path.
                case "view.exportlogfiles":
                    var logInfo1 = json.GetData<LogStatus>();
                    buttonCollectLogs.IsEnabled = true;
                    debugToggle.IsEnabled = true;
                    txtNotification.Text = $"{LocalizationManager.Instance.GetPropertyValue("DebugLogNotificationInfo")} {Environment.NewLine}\"{logInfo1.DownloadFilePath}\"";
                    (this.FindResource("animate") as System.Windows.Media.Animation.Storyboard).Begin(borderNotification);
                    break;
            }
        }

        /// <summary>
        /// Both controls stay disabled until the agent's view.exportlogfiles reply arrives; the
        /// request asks for logs covering seven days.
        /// </summary>
        private async void ButtonCollectLogs_Click(object sender, RoutedEventArgs e)
        {
            buttonCollectLogs.IsEnabled = false;
            debugToggle.IsEnabled = false;
            var jMessage = new JMessage() { Action = "view.exportlogfiles" };
            jMessage.SetData(new LogStatus() { NumberOfDays = 7 });
            await AgentIPCClient.SendAsync(jMessage);
        }

        /// <summary>
        /// Only raises Close; removing or hiding the view is up to the subscriber.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The user-driven path passes true as the second argument, whereas the status reply in
        /// ProcessMessage passes false.
        /// </summary>
        private async void DebugToggle_Checked(object sender, RoutedEventArgs e)
        {
            await LogHelper.EnableLogging(new LogStatus() { IsDebugEnabled = true }, true);
        }

        private async void DebugToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            await LogHelper.EnableLogging(new LogStatus() { IsDebugEnabled = false }, true);
        }

        /// <summary>
        /// Removes all three handlers so the pipe client and the AgentIPCClient events stop holding
        /// this view; the flag makes repeated calls do nothing. Instance still returns this same
        /// object afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Loaded -= TroubleshootView_Loaded;
                    AgentIPCClient.Connected -= AgentIPCClient_Connected;
                    if (AgentIPCClient.PipeClient != null)
                    {
                        AgentIPCClient.PipeClient.Received -= PipeClient_Received;
                    }
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
