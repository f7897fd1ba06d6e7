/*
 * Collects proxy credentials. OK raises an event carrying the user name and password, Cancel
 * raises a plain event, and the OK button is enabled only while both fields are non-empty. Clear
 * empties both fields and focuses the user name so the control can be reused.
 */
using System;
using System.CodeDom.Compiler;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace VeltaLio.WPF.WindowsClient.View
{
    /// <summary>
    /// Interaction logic for Proxy.xaml
    /// </summary>
    public partial class Proxy : UserControl
    {
        public Proxy()
        {
            InitializeComponent();
        }

        public event EventHandler<ProxyAuthEventArgs> OK;

        public event EventHandler Cancel;

        void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (Cancel != null)
            {
                Cancel(this, EventArgs.Empty);
            }
        }

        void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (OK != null)
            {
                OK(this, new ProxyAuthEventArgs(txtUserName.Text, txtPassword.Password));
            }
        }

        void TxtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Both change handlers apply the same check, so editing either field re-evaluates
            // whether OK is enabled.
            buttonOK.IsEnabled = (!string.IsNullOrEmpty(txtPassword.Password) && !string.IsNullOrEmpty(txtUserName.Text));
        }

        void TxtUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            buttonOK.IsEnabled = (!string.IsNullOrEmpty(txtPassword.Password) && !string.IsNullOrEmpty(txtUserName.Text));

        }

        public void Clear()
        {
            txtUserName.Text = "";
            txtPassword.Password = "";
            // Clearing the fields fires both change handlers, which disables OK again.
            txtUserName.Focus();
        }
    }
}
