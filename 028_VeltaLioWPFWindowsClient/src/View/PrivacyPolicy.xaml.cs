/*
 * Shows a privacy policy in a user control, loading HTML either from a file lookup or from an
 * embedded resource. The HTML goes into a WebBrowser when MSHTML is registered, and otherwise into
 * a plain-text TextBlock. When built with the isModel constructor, a one-second timer counts down
 * on the close button and invokes it automatically at zero. Clicking the button raises ButtonClick
 * and stops that timer in modal use. The first acknowledgement also sends an IPC message and
 * records that the policy was shown. Unloading disposes the control, detaching handlers and
 * stopping the timer.
 */
using VeltaLio.Auth;
using VeltaLio.Diagnostics;
using VeltaLio.Net;
using LocalizationManager = VeltaLio.Application.Localization.InternationalizationManager;
using VeltaLio.WPF.WindowsClient.Helper;
using VeltaLio.WPF.WindowsClient.Model;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace VeltaLio.WPF.WindowsClient.View
{
    // Declared inside the namespace so that it is found before the namespace VeltaLio.Utils.
    using Utils = VeltaLio.WPF.WindowsClient.Helper.Utils;

    public partial class PrivacyPolicy : UserControl, IDisposable
    {

        /// <summary>
        /// Created only by the isModel constructor; StopDelayTimer sets it back to null, so every
        /// use must allow for null.
        /// </summary>
        DispatcherTimer delayTimer;
        #region Properties
        /// <summary>
        /// determine privacy policy screen is opened as popup or model window
        /// </summary>
        public bool IsModel { get; set; }
        #endregion

        #region Member Variables
        public event EventHandler ButtonClick;
        /// <summary>
        /// The value shown is formatted before the decrement, so ticks display 5, 4, 3, 2, 1, and
        /// the fifth tick leaves it at 0 and triggers the automatic click.
        /// </summary>
        int timerCount = 5;
        /// <summary>
        /// Exactly one of webBrowser and privacyPlainTextFallback is created by
        /// BuildPrivacyHtmlHost; the other stays null, and later code branches on which one is set.
        /// </summary>
        private WebBrowser webBrowser;
        private System.Windows.Controls.TextBlock privacyPlainTextFallback;
        private bool disposed;
        /// <summary>
        /// Content is loaded on the first Loaded event only, since Loaded can fire again if the
        /// control is re-added to the tree; the button setup below still runs every time.
        /// </summary>
        bool ontimeflag = true;
        #endregion

        #region Constructors
        public PrivacyPolicy()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, because privacyHtmlHost is created by it.
            this.BuildPrivacyHtmlHost();
            // Handle the Loaded event.
            this.Loaded += new RoutedEventHandler(PrivacyPolicy_Loaded);
            this.Unloaded += PrivacyPolicy_Unloaded;
        }

        private void BuildPrivacyHtmlHost()
        {
            // Without a registered MSHTML control, the HTML is shown as wrapped, vertically
            // scrollable plain text instead.
            if (MshtmlWebBrowserSupport.IsMshtmlWebBrowserRegistered())
            {
                webBrowser = new WebBrowser();
                privacyHtmlHost.Content = webBrowser;
            }
            else
            {
                privacyPlainTextFallback = new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(8),
                    Foreground = System.Windows.Media.Brushes.Black,
                    FontSize = 12,
                    VerticalAlignment = VerticalAlignment.Top
                };
                privacyHtmlHost.Content = new ScrollViewer
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                    Content = privacyPlainTextFallback
                };
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the host and event handlers exist
        /// before the timer starts.
        /// </summary>
        public PrivacyPolicy(bool isModel) : this()
        {
            this.IsModel = isModel;
            // Bound to this control's dispatcher, so ticks run on the UI thread and may update
            // buttonClose directly.
            delayTimer = new DispatcherTimer(DispatcherPriority.Background, this.Dispatcher);
            delayTimer.Interval = TimeSpan.FromSeconds(1);
            delayTimer.Tick += new EventHandler(OnDelayTimerTick);
            delayTimer.Start();
        }
        #endregion
        private void StopDelayTimer()
        {
            if (this.delayTimer != null)
            {
                this.delayTimer.Stop();
                this.delayTimer = null;
            }
        }

        private void OnDelayTimerTick(object sender, EventArgs e)
        {
            buttonClose.Content = string.Format("{0} ({1})", LocalizationManager.Instance.GetPropertyValue("LAUNCHER_I_UNDERSTAND"), timerCount--);
            if (timerCount <= 0)
            {
                // Invoking through the automation peer behaves like a user click, so
                // OnButton_Click runs with all its side effects.
                var peer = new ButtonAutomationPeer(buttonClose);
                var invokeProv = peer?.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                invokeProv?.Invoke();
                // OnButton_Click may already have stopped the timer; StopDelayTimer tolerates the
                // field being null.
                StopDelayTimer();
            }
        }

        #region Controls Event Handler
        private void PrivacyPolicy_Loaded(object sender, RoutedEventArgs e)
        {
            if (ontimeflag)
            {
                ontimeflag = false;
                try
                {
                    // An empty or missing result falls back to an en-US resource embedded in this
                    // assembly, chosen by attended or unattended mode.
                    string content = Utils.GetFileContent("html", "privacy", 2, DeviceStateModel.Instance.IsUnAttendedMode);
                    if (string.IsNullOrEmpty(content))
                    {
                        string file = DeviceStateModel.Instance.IsUnAttendedMode ? "privacy_unattended_en-US.html" : "privacy_attended_en-US.html";
                        var assembly = Assembly.GetExecutingAssembly();
                        content = Utils.GetFileContent(assembly, file);
                    }
                    if (webBrowser != null)
                    {
                        webBrowser.ContextMenu = null;
                        if (!string.IsNullOrEmpty(content))
                        {
                            // Subscribed before NavigateToString, so the initial load passes
                            // through PrivacyWeb_Navigating, which lets the about: navigation
                            // continue.
                            webBrowser.Navigating += PrivacyWeb_Navigating;
                            webBrowser.NavigateToString(content);
                        }
                    }
                    else if (privacyPlainTextFallback != null && !string.IsNullOrEmpty(content))
                    {
                        privacyPlainTextFallback.Text = MshtmlWebBrowserSupport.HtmlToPlainText(content);
                    }
                }
                catch (Exception Ex)
                {
                    Logger.LogError("RemoteControlAuth", "RemoteControlAuth_Loaded", Ex.Message);
                }
            }

            // After the first acknowledgement the button becomes a plain Close that also answers
            // Escape; before it, the wider I Understand button answers only Enter.
            if (DeviceStateModel.Instance.HasPrivacyPolicyShown)
            {
                buttonClose.Content = LocalizationManager.Instance.GetPropertyValue("LAUNCHER_CLOSE");
                buttonClose.Width = 75;
                buttonClose.IsCancel = true;
                buttonClose.IsDefault = true;
            }
            else
            {
                buttonClose.Content = LocalizationManager.Instance.GetPropertyValue("LAUNCHER_I_UNDERSTAND");
                buttonClose.Width = 150;
                buttonClose.IsDefault = true;
                buttonClose.IsCancel = false;
            }
        }

        /// <summary>
        /// Null URIs and the about: scheme used by NavigateToString continue. Every other
        /// navigation is cancelled, and absolute URIs open in the shell's default handler instead
        /// of inside the control.
        /// </summary>
        private void PrivacyWeb_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                if (e.Uri == null)
                    return;
                if (string.Equals(e.Uri.Scheme, "about", StringComparison.OrdinalIgnoreCase))
                    return;
                e.Cancel = true;
                if (e.Uri.IsAbsoluteUri)
                    Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.LogError("PrivacyPolicy", "PrivacyWeb_Navigating", ex.Message);
            }
        }

        /// <summary>
        /// Raises ButtonClick on every click, including the automatic one from the timer.
        /// </summary>
        private async void OnButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ButtonClick != null)
            {
                this.ButtonClick(this, EventArgs.Empty);
            }
            if (this.IsModel)
            {
                this.StopDelayTimer();
            }
            // The shown flags are set only after the IPC send completes, so this branch runs at
            // most once per successful acknowledgement.
            if (!DeviceStateModel.Instance.HasPrivacyPolicyShown)
            {
                await AgentIPCClient.SendAsync(new JMessage
                {
                    Action = "view.ui.iunderstand"
                });
                DeviceStateModel.Instance.HasPrivacyPolicyShown = true;
                AuthProperties.HasPrivacyPolicyShown = true;
            }
        }

        private void PrivacyPolicy_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Dispose();
        }

        #endregion

        /// <summary>
        /// Managed cleanup runs only once and only when disposing is true; the Unloaded handler
        /// calls this through Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (webBrowser != null)
                    {
                        webBrowser.Navigating -= PrivacyWeb_Navigating;
                        webBrowser.Dispose();
                    }
                    // Dispose managed resources.
                    this.Loaded -= PrivacyPolicy_Loaded;
                    this.Unloaded -= PrivacyPolicy_Unloaded;
                    this.StopDelayTimer();
                }
            }
            // Set even when disposing is false, so a later Dispose(true) skips managed cleanup.
            disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
