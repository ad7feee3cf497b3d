/*
 * Shows the data-usage policy page. Once the page has loaded, it limits its host window to
 * minimizing, and a link click opens the privacy statement address.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using VPNCommon;

namespace TunnelUI.Pages
{
    public partial class DataUsagePolicyPage : Page
    {
        private static readonly Log4Net Log = Log4Net.GetLogger();
        /// <summary>
        /// Opened through the shell, so the system's handler for web addresses chooses the program
        /// that shows it.
        /// </summary>
        private const string PrivacyStatementUrl = "https://www.renvivan.com/trust-center/#privacy-notices";

        public DataUsagePolicyPage()
        {
            InitializeComponent();
            Loaded += DataUsagePolicyPage_Loaded;
        }

        private void DataUsagePolicyPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns null when the page is not inside a window. Any failure here is ignored
                // and the page still shows.
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.ResizeMode = System.Windows.ResizeMode.CanMinimize;
                }
            }
            catch
            {
            }
        }

        private void PrivacyStatementLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute must be true for a web address to open, because without it the
                // name is started as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = PrivacyStatementUrl,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                Log.ErrorLog("PrivacyStatementLink_Click Exception:{0}", ex);
            }
        }
    }
}
