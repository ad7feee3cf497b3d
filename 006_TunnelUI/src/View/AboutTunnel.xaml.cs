/*
 * Shows the about dialog for the tunnel client and drives three user actions: opening the privacy
 * page in a WinForms browser window, manually syncing tunnel configuration, and collecting
 * diagnostic logs into a zip. The constructor asks the tunnel service over IPC whether the sync
 * feature is on, and that answer decides whether the sync controls and last-sync text are shown at
 * all. A sync runs the HMAC token request on a background thread and comes back through
 * SyncTunnelConfigCallback, which marshals to the dispatcher to restore the button and refresh the
 * last-sync text. Log collection waits for a worker task that leaves the zip path in
 * zipFolderFileName, which the click handler then checks on disk.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Reflection;
using System.Diagnostics;
using IPCInterface;
using Enrollment.Entity;
using VPNCommon;
using TunnelUI.Resources.ResourceManager;
using System.IO;
using System.Windows.Interop;
using VPNCommon.FileSystem;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using Grpc.Net.Client;
using System.Threading;
using VPNUtils;
using TunnelUI.ViewModel;
using System.Windows.Forms;
using System.Windows.Media.Effects;
using System.Globalization;
using Utilities = VPNUtils.Utilities;

namespace TunnelUI.View
{
    /// <summary>
    /// Interaction logic for AboutTunnel.xaml
    /// </summary>
    public partial class AboutTunnel : System.Windows.Window
    {
        /// <summary>
        /// Model used for the sync request, the enrollment status and the stored last sync time.
        /// </summary>
        private TunnelUI.Model.BradaDorModel TunnelModel { get; set; }

        private TunnelUI.ViewModel.AboutTunnelViewModel AboutTunnelViewModel { get; set; }

        /// <summary>
        /// IPC channel to the tunnel service, used for the sync feature flag and for the registry,
        /// network and zip steps of log collection.
        /// </summary>
        private IIPCController TunnelIpcClient { get; set; }

        /// <summary>
        /// Zip path chosen by CollectTunnelRelatedInfo and read back by CollectLogsButton_Click to
        /// decide success; it is cleared after a successful collection.
        /// </summary>
        string zipFolderFileName = string.Empty;

        /// <summary>
        /// When true, the stored last sync time is converted to local time before it is formatted.
        /// </summary>
        private bool isTunVpnMode;

        /// <summary>
        /// Read once in the constructor, so a later change in the service is not seen until the
        /// dialog is created again.
        /// </summary>
        private bool rapidDtrEnabled;

        public AboutTunnel(Window owner, TunnelUI.Model.BradaDorModel tunnelModel, IIPCController tunnelIpcClient, bool isTunVpnMode)
        {
            InitializeComponent();
            this.Owner = owner;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Mirrors the layout for right-to-left UI cultures.
            this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            this.TunnelModel = tunnelModel;
            AboutTunnelViewModel = new AboutTunnelViewModel(null);
            this.DataContext = AboutTunnelViewModel;
            this.TunnelIpcClient = tunnelIpcClient;
            this.isTunVpnMode = isTunVpnMode;
            // rapidDtrEnabled must be set before UpdateLastSyncOnUi, which reads it to show or
            // hide the sync controls, and both need TunnelIpcClient assigned first.
            rapidDtrEnabled = RapidDtrEnabled();
            UpdateLastSyncOnUi();
        }

        /// <summary>
        /// Any IPC failure is logged and treated as disabled, so the sync controls stay hidden
        /// instead of the dialog failing to open.
        /// </summary>
        public bool RapidDtrEnabled()
        {
            try
            {
                return TunnelIpcClient.RapidDtrEnabled();
            }
            catch(Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("RapidDtrEnabled Exception:{0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Only the privacy link opens a window; any other URI is marked handled without navigating
        /// anywhere.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                if (string.Equals(e.Uri.AbsoluteUri, AboutTunnelViewModel.PrivacyHyperlink.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
                {
                    // The page loads in the embedded WinForms WebBrowser, found by its control
                    // name "webBrowser"; script errors are suppressed so faulty page scripts raise
                    // no error dialogs.
                    BrowserWindowForm dialog = new BrowserWindowForm();
                    System.Windows.Forms.WebBrowser webBrowser1 = (dialog.Controls["webBrowser"] as System.Windows.Forms.WebBrowser);
                    webBrowser1.ScriptErrorsSuppressed = true;
                    dialog.Show();
                    dialog.Text = "Privacy Page";
                    webBrowser1.Navigate(e.Uri.AbsoluteUri);
                }

                // Marking the event handled stops WPF's default handling of the navigation
                // request, and the catch below does the same on failure.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("Not able to redirect to {0} Exception:{1}", e.Uri?.AbsoluteUri, ex);
                e.Handled = true;
            }
        }

        private void PrivacyButton_Click(object sender, RoutedEventArgs e)
        {
            // Builds event args for the privacy URI and reuses the hyperlink handler, so the
            // button and the link behave the same.
            RequestNavigateEventArgs hyperlink = new RequestNavigateEventArgs(AboutTunnelViewModel.PrivacyHyperlink, string.Empty);
            Hyperlink_RequestNavigate(sender, hyperlink);
        }

        private void OpenSourceButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The notice file is resolved relative to the folder of the executing assembly,
                // not the current directory.
                Process.Start(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\UIResources\\opensource.26.03.txt");
            }
            catch (Exception ex) { Log4Net.GetLogger().ErrorLog("OpenSourceButton_Click {0}", ex); }
        }

        private void SyncConfigButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button and its visuals are greyed first so a second click can't start
                // another sync while this one runs; SyncTunnelConfigCallback enables them again.
                SyncConfig.IsEnabled = false;
                SyncText.Foreground = Brushes.DimGray;
                SyncImage.Source = new BitmapImage(new Uri("/Resources/Icons/Refresh/refresh-gray.png", UriKind.Relative));
                LastUpdate.Content = GlobalizationResourceManager.GetValue("SyncInProgress");
                LastUpdate.Foreground = Brushes.Gray;
                // The request runs on its own thread so the UI thread stays free; IsBackground
                // lets the process exit without waiting for it.
                Thread thread = new Thread(new ThreadStart(ProcessHmacTokenRequest))
                {
                    IsBackground = true
                };
                thread.Start();
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("SyncConfigButton_Click {0}", ex);
                e.Handled = true;
            }
        }

        private void ProcessHmacTokenRequest()
        {
            try
            {
                // The model reports the outcome by calling SyncTunnelConfigCallback, which may
                // happen off the UI thread.
                TunnelModel.ProcessHmacTokenRequest(SyncTunnelConfigCallback);
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("ProcessHmacTokenRequest {0}", ex);
            }
        }

        /// <summary>
        /// All control updates run inside Dispatcher.Invoke because the callback can arrive off the
        /// UI thread; awaiting the Task returned by the async lambda lets its exceptions reach the
        /// catch below.
        /// </summary>
        private async void SyncTunnelConfigCallback(bool hmacFound, string statusMessage)
        {
            try
            {
                await this.Dispatcher.Invoke(async () =>
                {
                    if (hmacFound)
                    {
                        // Enrollment is marked before the download status is awaited.
                        TunnelModel.SetEnrollmentStatus(true);

                        bool enrollmentSuccessful = await TunnelModel.GetDownloadStatusAsync();

                        if (enrollmentSuccessful)
                        {
                            SyncConfig.IsEnabled = enrollmentSuccessful;
                            SyncText.Foreground = Brushes.DodgerBlue;
                            SyncImage.Source = new BitmapImage(new Uri("/Resources/Icons/Refresh/refresh.png", UriKind.Relative));
                            LastUpdate.Foreground = Brushes.Black;

                            // Passing true adds a two-second pause before the last sync time is
                            // read again.
                            UpdateLastSyncOnUi(true);
                        }
                        else
                        {
                            // Download failed: the button offers Retry and the status shows a red
                            // error.
                            SyncConfig.IsEnabled = true;
                            SyncText.Text = GlobalizationResourceManager.GetValue("Retry");
                            SyncText.Foreground = Brushes.DodgerBlue;
                            SyncImage.Source = new BitmapImage(new Uri("/Resources/Icons/Refresh/refresh.png", UriKind.Relative));
                            LastUpdate.Content = GlobalizationResourceManager.GetValue("ErrorOccurred");
                            LastUpdate.Foreground = Brushes.Red;
                        }
                    }
                    else
                    {
                        SyncConfig.IsEnabled = true;
                        SyncText.Text = GlobalizationResourceManager.GetValue("Retry");
                        SyncText.Foreground = Brushes.DodgerBlue;
                        SyncImage.Source = new BitmapImage(new Uri("/Resources/Icons/Refresh/refresh.png", UriKind.Relative));
                        // statusMessage is used as a resource key for the localized text; an empty
                        // or blank message falls back to the HMACNotFound text.
                        LastUpdate.Content = string.IsNullOrWhiteSpace(statusMessage) ? GlobalizationResourceManager.GetValue("HMACNotFound") : GlobalizationResourceManager.GetValue(statusMessage);
                        LastUpdate.Foreground = Brushes.Red;
                    }
                });
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("SyncTunnelConfigCallback {0}", ex);
            }
        }

        private void CollectLogsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The status line is set before the folder dialog opens and cleared again if the
                // dialog is cancelled.
                ErrorMessage.Text = "Status: Logs Collection In Progress";
                FolderBrowserDialog folderDlg = new FolderBrowserDialog();
                folderDlg.ShowNewFolderButton = true;
                folderDlg.RootFolder = Environment.SpecialFolder.MyComputer;
                DialogResult browseOk = folderDlg.ShowDialog();

                IFileSystemWrapper fs = new FileSystemWrapper();
                if (browseOk == System.Windows.Forms.DialogResult.OK)
                {
                    CollectLogs.IsEnabled = false;
                    // Wait blocks the UI thread until collection finishes, so zipFolderFileName is
                    // set before File.Exists checks it; the button stays disabled meanwhile.
                    Task.Run(() =>
                    {
                        CollectTunnelRelatedInfo(folderDlg);
                    }).Wait();

                    CollectLogs.IsEnabled = true;
                    // Success is judged only by the zip existing on disk; a failure before zipping
                    // leaves the path pointing at a missing file, which reports an error.
                    if (File.Exists(zipFolderFileName))
                    {
                        ErrorMessage.Text = "Status: Collected Logs Successfully";
                        zipFolderFileName = string.Empty;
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
            catch(Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("CollectLogsButton_Click. Exception:{0}", ex);
            }
        }

        private void CollectTunnelRelatedInfo(FolderBrowserDialog folderDlg)
        {
            // Staging folder inside the chosen folder; any existing one is removed first so old
            // exports don't end up in the zip.
            String tempSubfolder = (folderDlg.SelectedPath + "\\tunnel_temp");
            try
            {
                if (Directory.Exists(tempSubfolder))
                {
                    Directory.Delete(tempSubfolder, true);
                }
                Directory.CreateDirectory(tempSubfolder);

                //export registry
                zipFolderFileName = (folderDlg.SelectedPath + "\\" + Guid.NewGuid().ToString() + "_All_Tunnel_logs.zip");
                // The zip name carries a new GUID so repeated collections into one folder don't
                // overwrite each other, and it is set before the exports so a later failure still
                // leaves a path to check.
                TunnelIpcClient.ExportRegistries(tempSubfolder);
                TunnelIpcClient.ExportNetworkInformation(tempSubfolder);
                TunnelIpcClient.ZipIt(tempSubfolder, zipFolderFileName);
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("CollectTunnelRelatedInfo. Exception:{0}", ex);
            }
            finally
            {
                // The staging folder is removed whether or not the exports and the zip succeeded,
                // so only the zip remains.
                if (Directory.Exists(tempSubfolder))
                {
                    Directory.Delete(tempSubfolder, true);
                }
            }
        }

        /// <summary>
        /// addDelay blocks the calling thread for two seconds before the sync time is read; the
        /// sync callback passes true after a successful download.
        /// </summary>
        private void UpdateLastSyncOnUi(bool addDelay = false)
        {
            if (addDelay)
            {
                Thread.Sleep(2000);
            }

            // Hidden, unlike Collapsed, keeps the space these controls take in the layout.
            if (rapidDtrEnabled)
            {
                SyncConfig.Visibility = Visibility.Visible;
                LastUpdate.Visibility = Visibility.Visible;
                LastUpdateLabel.Visibility = Visibility.Visible;
            }
            else
            {
                SyncConfig.Visibility = Visibility.Hidden;
                LastUpdate.Visibility = Visibility.Hidden;
                LastUpdateLabel.Visibility = Visibility.Hidden;
            }

            DateTime lastSyncDateTime = TunnelModel.GetLastSyncTime();
            // MinValue means no sync has been recorded yet, shown as the initial-sync prompt.
            if (lastSyncDateTime.Equals(DateTime.MinValue))
            {
                LastUpdate.Content = GlobalizationResourceManager.GetValue("InitialSyncRequired");
                return;
            }

            string lastUpdate = Utilities.ToRelativeDatetime(isTunVpnMode ? lastSyncDateTime.ToLocalTime() : lastSyncDateTime);
            Log4Net.GetLogger().InfoLog("Last Sync Time: {0}", lastUpdate);

            if (string.IsNullOrWhiteSpace(lastUpdate))
            {
                LastUpdate.Content = GlobalizationResourceManager.GetValue("ErrorOccurred");
                return;
            }

            // The relative time is split on spaces: the first token is kept as is, the second is
            // looked up as a resource key and any later tokens are dropped. A result such as "3
            // Hours" becomes "3" plus the localized value for "Hours", while a one-word result is
            // looked up whole.
            var lastUpdateArray = lastUpdate.Split(' ');
            LastUpdate.Content = lastUpdateArray != null && lastUpdateArray.Length > 1 ? $"{lastUpdateArray[0]} {GlobalizationResourceManager.GetValue(lastUpdateArray[1])}" : GlobalizationResourceManager.GetValue(lastUpdate);
        }
    }
}
