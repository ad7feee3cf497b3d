/*
 * Shows an About window over an owner window, binding enrollment details from
 * AboutTunnelStandaloneViewModel, and handles sync, unenroll, log collection, privacy and
 * open-source-notice actions. Unenroll greys out both the Unenroll and SyncConfig controls and
 * leaves their restoration to the Closed handler of UnenrollmentConfirmationWindow. Sync greys out
 * only SyncConfig and restores it itself once the model's download status comes back. Confirming
 * unenrollment closes the owner, this window and the application when the view model reports
 * success. Log collection runs CollectTunnelRelatedInfo on a worker task, and the two share their
 * result through the zipFolderFileName field, which the click handler checks after the task
 * finishes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using TunnelUI.Model;
using TunnelUI.Resources.ResourceManager;
using TunnelUI.ViewModel;
using VPNCommon;
using VPNCommon.FileSystem;
using IPCInterface;
using VPNUtils;

namespace TunnelUI.View.Standalone
{
    /// <summary>
    /// Interaction logic for AboutTunnelStandalone.xaml
    /// </summary>
    public partial class AboutTunnelStandalone : Window
    {
        private bool isTunVpnMode = false;
        private AboutTunnelStandaloneViewModel ViewModel { get; }
        private BradaDorModel tunnelModel { get; }
        /// <summary>
        /// Set only when the unenroll flow opens a confirmation window, which is why CloseWindow
        /// checks it for null.
        /// </summary>
        private UnenrollmentConfirmationWindow unenrollmentConfirmationWindow { get; set; }
        private IIPCController TunnelIpcClient { get; set; }
        /// <summary>
        /// Full path of the zip from the latest log collection. It is set on the worker task in
        /// CollectTunnelRelatedInfo and read by CollectLogsButton_Click once that task has been
        /// waited on. It is reset to empty after a success, so a later failed run cannot report the
        /// old file.
        /// </summary>
        private string zipFolderFileName = string.Empty;
        public AboutTunnelStandalone(Window owner, BradaDorModel tunnelModel, IIPCController tunnelIpcClient, bool isTunVpnMode)
        {
            InitializeComponent();
            Owner = owner;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Mirrors the layout when the current UI culture writes right to left.
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;

            this.tunnelModel = tunnelModel;
            this.ViewModel = new AboutTunnelStandaloneViewModel(tunnelModel);
            this.TunnelIpcClient = tunnelIpcClient;

            // Trimming runs before DataContext is set so that bindings first read the shortened
            // values. The view model's constructor has already filled those fields from the model.
            TrimFields();
            DataContext = this.ViewModel;

            // Closing the owner also runs CloseWindow, so an open confirmation window is closed
            // along with it.
            Owner.Closed += (s, e) => { CloseWindow(); };
            Closed += (s, e) => { CloseWindow(); };
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Only the view model's privacy link, compared case-insensitively, opens the
                // embedded browser form. Any other URI is marked handled and nothing is opened.
                if (string.Equals(e.Uri.AbsoluteUri, ViewModel.PrivacyHyperlink.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
                {
                    BrowserWindowForm browserWindowForm = new BrowserWindowForm();
                    // The control is looked up by the key "webBrowser". If no WebBrowser is found
                    // under that key, the cast gives null and the exception on the next line lands
                    // in the catch below.
                    System.Windows.Forms.WebBrowser webBrowser = browserWindowForm.Controls["webBrowser"] as System.Windows.Forms.WebBrowser;
                    webBrowser.ScriptErrorsSuppressed = true;
                    browserWindowForm.Show();
                    browserWindowForm.Text = "Privacy Page";
                    webBrowser.Navigate(e.Uri.AbsoluteUri);
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("Not able to redirect to {0} Exception:{1}", e.Uri?.AbsoluteUri, ex);
                // Handled is set on failure too, so the error is only logged and nothing is shown
                // to the user.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the Click event of the UnenrollButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void UnenrollButton_Click(object sender, RoutedEventArgs e)
        {
            // Disable the unenroll button
            Unenroll.IsEnabled = false;
            UnenrollText.Foreground = Brushes.DimGray;
            Unenroll.Foreground = Brushes.DimGray;

            // Disable the sync button
            SyncConfig.IsEnabled = false;
            SyncText.Foreground = Brushes.DimGray;
            SyncImage.Source = new BitmapImage(new Uri("/Resources/Icons/Refresh/refresh-gray.png", UriKind.Relative));

            // Both buttons stay disabled while the confirmation window is open. Its Closed handler
            // restores them whether the user cancels or confirms.
            unenrollmentConfirmationWindow = new UnenrollmentConfirmationWindow(this);
            // Wires the confirmation window's own Unenroll button to this window, so confirming
            // runs UnEnrollConfirm_Click here.
            unenrollmentConfirmationWindow.UnenrollButton.Click += UnEnrollConfirm_Click;
            unenrollmentConfirmationWindow.Show();
        }

        /// <summary>
        /// Handles the Click event of the SyncConfigButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void SyncConfigButton_Click(object sender, RoutedEventArgs e)
        {
            // Disable the sync button
            SyncConfig.IsEnabled = false;
            SyncText.Foreground = Brushes.DimGray;

            SyncImage.Source = new BitmapImage(new Uri("/Resources/Icons/Refresh/refresh-gray.png", UriKind.Relative));
            LastUpdate.Content = GlobalizationResourceManager.GetValue("SyncInProgress");
            LastUpdate.Foreground = Brushes.Gray;

            // Passes true to SetEnrollmentStatus before awaiting the download status. The await
            // resumes on the UI thread, so the control updates below run there.
            tunnelModel.SetEnrollmentStatus(true);
            bool isDownloadComplete = await tunnelModel.GetDownloadStatusAsync();

            if (isDownloadComplete)
            {
                // isDownloadComplete is true in this branch, so this re-enables sync.
                SyncConfig.IsEnabled = isDownloadComplete;
                SyncText.Foreground = Brushes.DodgerBlue;
                SyncImage.Source = new BitmapImage(new Uri("/Resources/Icons/Refresh/refresh.png", UriKind.Relative));
                LastUpdate.Foreground = Brushes.Black;

                // Reloading writes untrimmed values back into the view model's fields, so
                // TrimFields must run again before the label is refreshed.
                ViewModel.GetEnrollmentDetails();
                TrimFields();
                LastUpdate.Content = ViewModel.LastUpdate;
            }
            else
            {
                SyncConfig.IsEnabled = true;
                // On failure sync stays enabled but is relabelled with the localized Retry text,
                // and the status label shows the localized error in red.
                SyncText.Text = GlobalizationResourceManager.GetValue("Retry");

                SyncText.Foreground = Brushes.DodgerBlue;
                SyncImage.Source = new BitmapImage(new Uri("/Resources/Icons/Refresh/refresh.png", UriKind.Relative));
                LastUpdate.Content = GlobalizationResourceManager.GetValue("ErrorOccurred");
                LastUpdate.Foreground = Brushes.Red;
            }
        }

        /// <summary>
        /// Handles the UnEnroll Confirm Click
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void UnEnrollConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Close the unenrollment confirmation window
            unenrollmentConfirmationWindow.Close();

            // Unenroll the device
            if (ViewModel.UnEnrollDevice())
            {
                // Close the tunnel and stop
                Owner.Close();
                this.Close();
                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                // By this point, closing the confirmation window has already re-enabled the
                // Unenroll and sync controls through its Closed handler. This window then closes
                // as well.
                ErrorMessage.Text = "Error Occurred while unenrolling device";
                ErrorMessage.Foreground = Brushes.Red;
                this.Close();
            }
        }

        private void CollectLogsButton_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderDlg = null;
            try
            {
                // The in-progress status is set before the dialog opens and is cleared again if
                // the user cancels the dialog.
                ErrorMessage.Text = "Status: Logs Collections In progress";
                folderDlg = new FolderBrowserDialog();
                folderDlg.ShowNewFolderButton = true;
                folderDlg.RootFolder = Environment.SpecialFolder.MyComputer;

                var result = folderDlg.ShowDialog();
                FileSystemWrapper fileSystemWrapper = new FileSystemWrapper();
                if (result.Equals(System.Windows.Forms.DialogResult.OK))
                {
                    CollectLogs.IsEnabled = false;
                    // Wait keeps this handler on the UI thread until the worker finishes. That way
                    // zipFolderFileName is read only after CollectTunnelRelatedInfo has set it.
                    System.Threading.Tasks.Task.Run(() => CollectTunnelRelatedInfo(folderDlg)).Wait();
                    CollectLogs.IsEnabled = true;
                    // Success is judged only by whether the zip file exists, because
                    // CollectTunnelRelatedInfo logs its own exceptions and returns nothing.
                    if (File.Exists(zipFolderFileName))
                    {
                        ErrorMessage.Text = "Status: Collected Logs Successfully";
                        zipFolderFileName= string.Empty;
                    }
                    else
                    {
                        ErrorMessage.Text = "Status: Error Occured collecting the logs";
                    }
                }
                else
                {
                    ErrorMessage.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the dialog or the wait are only logged, and the status text
                // keeps whatever value it last had.
                Log4Net.GetLogger().ErrorLog("CollectLogsButton_Click. Exception:{0}", ex);
            }
        }

        private void CollectTunnelRelatedInfo(FolderBrowserDialog folderDlg)
        {
            // Scratch folder under the chosen path. Any existing one is deleted first so stale
            // exports are not zipped, and the finally block removes it again whatever the outcome.
            string tempFolderPath = $"{folderDlg.SelectedPath}\\tunnel_temp";
            try
            {
                if (Directory.Exists(tempFolderPath))
                {
                    Directory.Delete(tempFolderPath, true);
                }

                Directory.CreateDirectory(tempFolderPath);
                // A fresh GUID makes each run's zip name distinct, such as
                // <guid>_All_Tunnel_logs.zip in the chosen folder. The field is set before the IPC
                // calls, so if ZipIt fails the caller finds no file at that path.
                zipFolderFileName = $"{folderDlg.SelectedPath}\\{Guid.NewGuid().ToString()}_All_Tunnel_logs.zip";
                // Registry and network exports are written into the scratch folder through the IPC
                // client, then ZipIt packs that folder into the zip path.
                TunnelIpcClient.ExportRegistries(tempFolderPath);
                TunnelIpcClient.ExportNetworkInformation(tempFolderPath);
                TunnelIpcClient.ZipIt(tempFolderPath, zipFolderFileName);
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("CollectTunnelRelatedInfo. Exception:{0}", ex);
            }
            finally
            {
                if (Directory.Exists(tempFolderPath))
                {
                    Directory.Delete(tempFolderPath, true);
                }
            }
        }

        /// <summary>
        /// Shortens any field longer than 30 characters to its first 30 plus "...". For example, a
        /// 42-character URL becomes 33 characters, while values of 30 or fewer are left unchanged.
        /// Each setter raises PropertyChanged, so bound controls update.
        /// </summary>
        private void TrimFields()
        {
            if (ViewModel.ServerUrl.Length > 30)
            {
                ViewModel.ServerUrl = ViewModel.ServerUrl.Remove(30) + "...";
            }

            if (ViewModel.GroupId.Length > 30)
            {
                ViewModel.GroupId = ViewModel.GroupId.Remove(30) + "...";
            }

            if (ViewModel.UserName.Length > 30)
            {
                ViewModel.UserName = ViewModel.UserName.Remove(30) + "...";
            }
        }

        private void PrivacyButton_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the hyperlink handler with a synthesized event carrying the privacy link, so
            // this button opens the same embedded browser form.
            var eventArg = new RequestNavigateEventArgs(ViewModel.PrivacyHyperlink, string.Empty);
            Hyperlink_RequestNavigate(sender, eventArg);
        }

        private void OpenSourceButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The notice text file is looked up next to the executing assembly and handed to
                // Process.Start. Any failure is only logged.
                string mypath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                Process.Start(mypath + "\\UIResources\\opensource.26.03.txt");
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("OpenSourceButton_Click {0}", ex);
            }
        }

        /// <summary>
        /// Runs when either this window or its owner closes. It closes a still-open confirmation
        /// window and detaches its Unenroll click handler.
        /// </summary>
        private void CloseWindow()
        {
            if (unenrollmentConfirmationWindow != null)
            {
                unenrollmentConfirmationWindow.Close();
                unenrollmentConfirmationWindow.UnenrollButton.Click -= UnEnrollConfirm_Click;
            }

            Owner.Closed -= (s, e) => { CloseWindow(); };
            Closed -= (s, e) => { CloseWindow(); };
        }
    }
}
