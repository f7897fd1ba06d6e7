/*
 * Backs an about panel bound to the shared device state: it reveals the culture selector only in
 * debug mode, copies the alternate device id to the clipboard, and raises Close so the hosting
 * view can dismiss it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VeltaLio.WPF.WindowsClient.Model;

namespace VeltaLio.WPF.WindowsClient.View
{
    /// <summary>
    /// Interaction logic for AboutPage.xaml
    /// </summary>
    public partial class AboutPage : UserControl
    {
        public event EventHandler Close;

        public AboutPage()
        {
            InitializeComponent();
            DataContext = DeviceStateModel.Instance;
            Loaded += AboutPage_Loaded;
        }

        private void AboutPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Checked once per Loaded; when debug mode is off the selector keeps the visibility
            // set in markup.
            if (DeviceStateModel.Instance.IsDebugMode)
            {
                combo_culture.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void ButtonCopy_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetText(DeviceStateModel.Instance.AltDeviceId);
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            if (Close != null)
            {
                Close(this, EventArgs.Empty);
            }
        }
    }
}
