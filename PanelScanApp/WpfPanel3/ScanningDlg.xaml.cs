/*
 * Progress window shown while a scan runs, whose close is refused while bBusy is true.
 * ScanningDlgClose clears the flag and then closes on the window's thread, which is the path meant
 * for ending the dialog. Messages from other threads reach the text through synchronous
 * Dispatcher.Invoke calls.
 */
using System;
using System.Text;
using System.Printing;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace WpfPanel3
{
    public partial class ScanningDlg : Window
    {
        private PanelScanApp.Localization local;
        /// <summary>
        /// Starts true, so OnClosing blocks a close from the title bar while scanning.
        /// </summary>
        internal bool bBusy = true;

        public ScanningDlg()
        {
            InitializeComponent();
            local = new PanelScanApp.Localization();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock_Scanning.Text = "";
            this.Title = local.GetString("strScanningInProgress");
            bBusy = true;
            // Hooked at load, so only closes after loading pass through the busy check.
            this.Closing += new System.ComponentModel.CancelEventHandler(OnClosing);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Clears the static reference so other code stops using this closed window.
            Prescan.scanningDlg = null;
            Console.WriteLine("Scanning process bar closed");
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (bBusy == true)
            {// Canceling the close...
                e.Cancel = true;
            }
        }

        internal void DisplayMessage(string strMessage)
        {
            Action a = delegate()
            {
                TextBlock_Scanning.Text = strMessage;
            };
            this.Dispatcher.Invoke(a, null);
        }

        internal void ScanningDlgClose()
        {
            // Must be cleared before Close, or OnClosing would cancel it.
            bBusy = false;
            Action a = delegate()
            {
                this.Close();
            };
            this.Dispatcher.Invoke(a, null);
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Prescan.scanUI.CancelScanning();
            Console.WriteLine("User cancel the scan process");
            // While bBusy is still true this Close is itself cancelled, so the window stays open
            // until ScanningDlgClose runs, unless CancelScanning has cleared the flag already.
            this.Close();
        }
    }
}
