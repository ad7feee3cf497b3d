/*
 * The page shows version, enrollment and privacy details through an AboutTunnelViewModel built
 * over the shared tunnel model, and it offers three actions. The privacy and open-source buttons
 * pass a link or a file path to Process.Start and log any exception rather than letting it escape.
 * Unenroll asks for confirmation in a dialog owned by the hosting window, then asks the tunnel
 * model to unenroll, and ends the application on success.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using IPCInterface;
using TunnelUI.Model;
using TunnelUI.Resources.ResourceManager;
using TunnelUI.View.Standalone;
using TunnelUI.ViewModel;
using VPNCommon;
using Application = System.Windows.Application;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for AboutTunnelPage.xaml: version, enrollment, privacy and open-source
    /// notices, and unenroll.
    /// </summary>
    public partial class AboutTunnelPage : Page
    {
        private static readonly Log4Net Logger = Log4Net.GetLogger();
        private readonly Window owner;
        private readonly BradaDorModel tunnelModel;
        private readonly AboutTunnelViewModel viewModel;

        public AboutTunnelPage(Window owner, BradaDorModel tunnelModel, IIPCController tunnelIpcClient)
        {
            InitializeComponent();
            this.owner = owner;
            this.tunnelModel = tunnelModel;
            viewModel = new AboutTunnelViewModel(tunnelModel);
            DataContext = viewModel;
        }

        private void PrivacyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // AbsoluteUri gives the link's full string form; a null link or a start failure is
                // caught and only logged.
                Process.Start(viewModel.PrivacyHyperlink.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("PrivacyButton_Click {0}", ex);
            }
        }

        private void OpenSourceButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The notice file is resolved against the application's base directory, so the
                // current working directory does not affect it.
                Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UIResources", "opensource.26.03.txt"));
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("OpenSourceButton_Click {0}", ex);
            }
        }

        /// <summary>
        /// After the user confirms, the service unenrolls the device and the application exits; a
        /// refusal keeps the page with an error.
        /// </summary>
        private void UnenrollButton_Click(object sender, RoutedEventArgs e)
        {
            // This handler never re-enables the button, so after a cancel or a failed unenroll its
            // state rests with the confirmation window it is handed to.
            UnenrollButton.IsEnabled = false;
            var confirmation = new UnenrollmentConfirmationWindowNewUI(UnenrollButton) { Owner = owner };
            if (confirmation.ShowDialog() == true)
            {
                if (tunnelModel.UnenrollDevice(true))
                {
                    // Success shuts down the whole application, not just this page.
                    Application.Current.Shutdown();
                }
                else
                {
                    // On refusal the page stays open with the localized message.
                    ErrorMessage.Text = GlobalizationResourceManager.GetValue("ErrorOccurred");
                }
            }
        }
    }
}
