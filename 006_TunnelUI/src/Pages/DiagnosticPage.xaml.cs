/*
 * Backs a diagnostics page with a debug-logging switch and a log-collection flow. The switch asks
 * the tunnel model to change the service's log level and copies that level to the local logger
 * only when the call reports success. Collecting logs asks for a folder and runs
 * CollectTunnelRelatedInfo on a worker thread, which has the service's IPC client export registry
 * and network data into a temporary subfolder and zip it. An overlay moves through in-progress,
 * succeeded, failed or hidden states, and zipFolderFileName is shared between that worker and the
 * UI handlers that open or clear the result.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using TunnelUI.ViewModel;
using VPNCommon;
using Application = System.Windows.Application;
using TextBox = System.Windows.Controls.TextBox;

namespace TunnelUI.Pages
{
    public partial class DiagnosticPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Full path of the latest archive. It is set on the worker thread and cleared once the
        /// overlay is closed or the folder opened.
        /// </summary>
        private string zipFolderFileName = string.Empty;
        /// <summary>
        /// Folder chosen for the export; it is used to open the folder when no archive file exists.
        /// </summary>
        private string logExportFolderPath = string.Empty;
        private bool isDebugToggleEnabled;
        private string tunnelUpTime;
        private DateTime? lastConnectedTime;
        /// <summary>
        /// Replaced on each collection run; the cancel button signals whichever run is current.
        /// </summary>
        private CancellationTokenSource logCollectionCts;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsDebugToggleEnabled
        {
            get => isDebugToggleEnabled;
            set
            {
                if (isDebugToggleEnabled != value)
                {
                    isDebugToggleEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDebugToggleEnabled)));
                }
            }
        }

        public string TunnelUpTime
        {
            get => tunnelUpTime;
            private set
            {
                if (tunnelUpTime != value)
                {
                    tunnelUpTime = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TunnelUpTime)));
                }
            }
        }

        private BradaDorViewModel ViewModel { get; set; }

        private Log4Net Logger { get; set; }

        public DiagnosticPage(Log4Net logger, BradaDorViewModel viewModel)
        {
            InitializeComponent();
            this.ViewModel = viewModel;
            this.Logger = logger;
            // The switch starts on when the logger's level enum is at or above LOG_LVL_DEBUG,
            // otherwise off.
            if (logger.LogLevel >= LOG_LEVEL.LOG_LVL_DEBUG)
            {
                IsDebugToggleEnabled = true;
            }
            else
            {
                IsDebugToggleEnabled = false;
            }

            // The page itself is the binding source, so bindings resolve against
            // IsDebugToggleEnabled and TunnelUpTime.
            this.DataContext = this;
            this.DebugToggle.Click += DebugToggle_Click;
        }

        /// <summary>
        /// Lets the owner set the switch's state without changing any log level.
        /// </summary>
        public void Toggle(bool status)
        {
            IsDebugToggleEnabled = status;
        }

        private void DebugToggle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is ToggleButton debugToggle)
                {
                    LOG_LEVEL logLevel = default(LOG_LEVEL);
                    if (debugToggle.IsChecked == true)
                    {
                        if (this.ViewModel != null)
                        {
                            logLevel = Util.GetLogLevel("Debug");
                            // The local logger changes only after the service accepts the new
                            // level. On refusal the switch can show checked while both levels stay
                            // unchanged.
                            if (this.ViewModel.TunnelModel.SetLogLevel(logLevel))
                            {
                                this.Logger.LogLevel = logLevel;
                            }
                        }
                    }
                    else
                    {
                        // Switching off sets Warning, not the level in force before debug was
                        // turned on.
                        logLevel = Util.GetLogLevel("Warning");
                        if (this.ViewModel != null && this.ViewModel.TunnelModel.SetLogLevel(logLevel))
                        {
                            this.Logger.LogLevel = logLevel;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("DebugToggle_Click. Exception:{0}", ex);
            }
        }

        private async void CollectLogsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string selectedPath;
                using (var folderBrowserDialog = new FolderBrowserDialog())
                {
                    folderBrowserDialog.ShowNewFolderButton = true;
                    folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
                    // Cancelling the dialog returns with nothing changed and the overlay never
                    // shown.
                    if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    selectedPath = folderBrowserDialog.SelectedPath;
                }
                logExportFolderPath = selectedPath;
                // Disabled for the whole run so a second collection cannot start while one is
                // running.
                CollectLogs.IsEnabled = false;
                ErrorMessage.Visibility = System.Windows.Visibility.Collapsed;
                ShowLogCollectionOverlay(inProgress: true);

                logCollectionCts = new CancellationTokenSource();
                CancellationToken token = logCollectionCts.Token;
                // The token only stops the task from starting if it is already cancelled. Once the
                // task is running, CollectTunnelRelatedInfo checks it between steps itself.
                bool isSuccess = await Task.Run(() => CollectTunnelRelatedInfo(selectedPath, token), token);

                CollectLogs.IsEnabled = true;
                // Cancellation is checked first, so a cancelled run that still returned true shows
                // no result panel.
                if (token.IsCancellationRequested)
                {
                    HideLogCollectionOverlay();
                }
                else if (isSuccess && File.Exists(zipFolderFileName))
                {
                    ShowLogCollectionOverlay(inProgress: false, succeeded: true);
                }
                else
                {
                    ShowLogCollectionOverlay(inProgress: false, succeeded: false);
                }
            }
            catch (OperationCanceledException)
            {
                // Reached when the task was cancelled before it started.
                HideLogCollectionOverlay();
                CollectLogs.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("CollectLogsButton_Click. Exception:{0}", ex);
                CollectLogs.IsEnabled = true;
                ShowLogCollectionOverlay(inProgress: false, succeeded: false);
            }
        }

        private void CancelLogCollectionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancel only sets the signal. The worker stops at its next check, and an IPC call
                // already in progress runs to the end.
                logCollectionCts?.Cancel();
                HideLogCollectionOverlay();
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("CancelLogCollectionButton_Click. Exception:{0}", ex);
            }
        }

        private void CloseLogCollectionButton_Click(object sender, RoutedEventArgs e)
        {
            HideLogCollectionOverlay();
            // Cleared so a later Open does not point at an archive from an earlier run.
            zipFolderFileName = string.Empty;
        }

        private void OpenLogFolderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(zipFolderFileName))
                {
                    // /select opens Explorer with the archive highlighted; the quotes keep paths
                    // with spaces intact.
                    Process.Start("explorer.exe", $"/select, \"{zipFolderFileName}\"");
                }
                else if (!string.IsNullOrEmpty(logExportFolderPath) && Directory.Exists(logExportFolderPath))
                {
                    Process.Start("explorer.exe", logExportFolderPath);
                }
                // The overlay is hidden whether or not Explorer was started.
                HideLogCollectionOverlay();
                zipFolderFileName = string.Empty;
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("OpenLogFolderButton_Click. Exception:{0}", ex);
            }
        }

        /// <summary>
        /// At most one result panel is visible: the progress panel while inProgress is true,
        /// otherwise the completed or failed panel chosen by succeeded.
        /// </summary>
        private void ShowLogCollectionOverlay(bool inProgress, bool succeeded = false)
        {
            LogCollectionOverlay.Visibility = System.Windows.Visibility.Visible;
            LogCollectionInProgressPanel.Visibility = inProgress ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            LogCollectionCompletedPanel.Visibility = !inProgress && succeeded ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            LogCollectionFailedPanel.Visibility = !inProgress && !succeeded ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void HideLogCollectionOverlay()
        {
            LogCollectionOverlay.Visibility = System.Windows.Visibility.Collapsed;
        }

        private bool CollectTunnelRelatedInfo(string folderPath, CancellationToken cancellationToken)
        {
            // The temporary subfolder sits inside the chosen folder. Any existing one is deleted
            // first, so stale files do not end up in the archive.
            var tempFolderPath = Path.Combine(folderPath, "tunnel_temp");
            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                if (Directory.Exists(tempFolderPath))
                {
                    Directory.Delete(tempFolderPath, true);
                }
                Directory.CreateDirectory(tempFolderPath);
                // The GUID prefix gives each run a new name, so earlier archives in the same
                // folder are not overwritten.
                zipFolderFileName = Path.Combine(folderPath, $"{Guid.NewGuid()}_All_Tunnel_logs.zip");
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                this.ViewModel.GetTunnelIpcClient().ExportRegistries(tempFolderPath);
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                this.ViewModel.GetTunnelIpcClient().ExportNetworkInformation(tempFolderPath);
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                this.ViewModel.GetTunnelIpcClient().ZipIt(tempFolderPath, zipFolderFileName);
                // True means every step returned. The caller still checks that the zip file
                // exists.
                return true;
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("CollectTunnelRelatedInfo. Exception:{0}", ex);
                return false;
            }
            finally
            {
                // Runs on success, failure and cancellation alike. An exception thrown by this
                // delete escapes the method and reaches the click handler's general catch, which
                // shows the failed panel.
                if (Directory.Exists(tempFolderPath))
                {
                    Directory.Delete(tempFolderPath, true);
                }
            }
        }
    }
}
