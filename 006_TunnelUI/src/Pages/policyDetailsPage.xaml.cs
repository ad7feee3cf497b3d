/*
 * Shows policy details, a last-sync text and a Sync Now button, all following the sync state kept
 * on BradaDorModel. While the page is loaded, it listens to the model's SyncStateChanged event and
 * applies that state on the UI thread. Sync Now marks the model busy and runs the HMAC token
 * request on a background thread. The callback then runs on the Dispatcher and either records
 * failure, or sets the enrollment status, waits for the configuration download and records the
 * result. UpdateLastSyncOnUi sets the controls' visibility and turns the last sync time into
 * localized relative text.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using IPCInterface;
using TunnelUI.Model;
using VPNCommon;
using Application = System.Windows.Application;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for PolicyDetailsPage.xaml
    /// </summary>
    public partial class PolicyDetailsPage : Page
    {
        private readonly ViewModel.PolicyDetailsViewModel viewModel;
        private readonly BradaDorModel tunnelModel;
        private readonly IIPCController tunnelIpcClient;
        /// <summary>
        /// Read once at construction. It decides whether the last-sync text and the Sync Now button
        /// are shown at all.
        /// </summary>
        private readonly bool rapidDtrEnabled;
        private readonly bool isTunVpnMode;
        /// <summary>
        /// Selects the time source in UpdateLastSyncOnUi: the enrolled device's LastUpdateTime when
        /// true, otherwise the model's last sync time.
        /// </summary>
        private readonly bool isStcMode;

        public PolicyDetailsPage(BradaDorModel tunnelModel, IIPCController tunnelIpcClient, bool isTunVpnMode = false)
        {
            InitializeComponent();
            this.tunnelModel = tunnelModel;
            this.tunnelIpcClient = tunnelIpcClient;
            this.isTunVpnMode = isTunVpnMode;
            isStcMode = Configuration.GetInstance().IsStcMode();
            rapidDtrEnabled = RapidDtrEnabled();
            var url = tunnelIpcClient.GetManagementServerUrl();
            viewModel = new ViewModel.PolicyDetailsViewModel() { ManagementServerUrl = url };
            DataContext = viewModel;

            // Fills the last-sync text before the page is shown. ApplySyncState runs again when
            // the page is loaded.
            UpdateLastSyncOnUi();
            Loaded += OnPageLoaded;
            Unloaded += OnPageUnloaded;
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            if (tunnelModel != null)
            {
                // Removing the handler before adding it keeps a single subscription when Loaded
                // fires more than once, such as after navigating back to the page.
                tunnelModel.SyncStateChanged -= OnSyncStateChanged;
                tunnelModel.SyncStateChanged += OnSyncStateChanged;
            }
            ApplySyncState();
        }

        private void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            if (tunnelModel != null)
            {
                // Unsubscribes so the model stops calling into a page that is no longer loaded.
                tunnelModel.SyncStateChanged -= OnSyncStateChanged;
            }
        }

        private void OnSyncStateChanged(object sender, EventArgs e)
        {
            // The event can be raised from the sync thread, while ApplySyncState touches controls.
            // Calls from other threads are therefore queued to the UI thread with BeginInvoke.
            if (Dispatcher.CheckAccess())
            {
                ApplySyncState();
                return;
            }

            Dispatcher.BeginInvoke((Action)ApplySyncState);
        }

        private void ApplySyncState()
        {
            if (tunnelModel == null)
            {
                return;
            }

            // The order matters: in progress takes priority over success, and the retry branch
            // runs only when a status message exists. With no success and no message, the controls
            // are left as they are.
            if (tunnelModel.IsSyncInProgress)
            {
                SyncNowButton.IsEnabled = false;
                SyncNowButton.Content = TunnelUI.Resources.ResourceManager.GlobalizationResourceManager
                    .GetValue("SyncInProgress");
                viewModel.LastSyncDisplay = TunnelUI.Resources.ResourceManager.GlobalizationResourceManager
                    .GetValue("SyncInProgress");
                return;
            }

            if (tunnelModel.LastSyncSucceeded)
            {
                SyncNowButton.IsEnabled = true;
                SyncNowButton.Content = TunnelUI.Resources.ResourceManager.GlobalizationResourceManager
                    .GetValue("SyncNow");
                UpdateLastSyncOnUi();
                return;
            }

            if (!string.IsNullOrEmpty(tunnelModel.LastSyncStatusMessage))
            {
                SyncNowButton.IsEnabled = true;
                SyncNowButton.Content = TunnelUI.Resources.ResourceManager.GlobalizationResourceManager
                    .GetValue("Retry");
                viewModel.LastSyncDisplay = tunnelModel.LastSyncStatusMessage;
            }
        }

        private bool RapidDtrEnabled()
        {
            try
            {
                // A null client and a thrown IPC call both give false, which hides the sync
                // controls.
                return tunnelIpcClient?.RapidDtrEnabled() ?? false;
            }
            catch (Exception exception)
            {
                Log4Net.GetLogger().ErrorLog("RapidDtrEnabled Exception:{0}",exception);
                return false;
            }
        }

        private void SyncNowButton_Click(object sender, RoutedEventArgs e)
        {
            tunnelModel?.SetSyncInProgress();
            // Runs on a background thread so the request does not block the UI and does not keep
            // the process alive on exit.
            var thr = new Thread(ProcessHmacTokenRequest)
            {
                IsBackground = true
            };

            thr.Start();
        }

        private void ProcessHmacTokenRequest()
        {
            try
            {
                tunnelModel?.ProcessHmacTokenRequest(SyncTunnelConfigCallback);
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("ProcessHmacTokenRequest {0}", ex);
                // An exception is reported through the same callback as a failure, so the model
                // leaves the in-progress state with an error message.
                SyncTunnelConfigCallback(false, "ErrorOccurred");
            }
        }
        
        private async void SyncTunnelConfigCallback(bool hmacFound, string statusMessage)
        {
            // Dispatcher.Invoke runs the lambda on the UI thread and returns its Task. Awaiting
            // that Task makes this method finish only after the download wait.
            await Dispatcher.Invoke(async () =>
            {
                if (!hmacFound)
                {
                    // A blank message falls back to the HMACNotFound key. Otherwise the message
                    // itself is used as a key, such as "ErrorOccurred" from
                    // ProcessHmacTokenRequest.
                    tunnelModel?.SetSyncCompleted(false, TunnelUI.Resources.ResourceManager.GlobalizationResourceManager
                        .GetValue(string.IsNullOrWhiteSpace(statusMessage) ? "HMACNotFound" : statusMessage));
                    return;
                }

                tunnelModel?.SetEnrollmentStatus(true);

                // A true result refreshes the last-sync text before success is recorded. A false
                // result, or a null model, records the generic error.
                if (tunnelModel != null && await tunnelModel.GetDownloadStatusAsync())
                {
                    // With addDelay, UpdateLastSyncOnUi sleeps two seconds on the calling thread
                    // before it reads the new sync time.
                    UpdateLastSyncOnUi(true);
                    tunnelModel.SetSyncCompleted(true, null);
                }
                else
                {
                    tunnelModel?.SetSyncCompleted(false, TunnelUI.Resources.ResourceManager.GlobalizationResourceManager
                        .GetValue("ErrorOccurred"));
                }
            });
        }

        private void UpdateLastSyncOnUi(bool addDelay = false)
        {
            if (addDelay)
            {
                Thread.Sleep(2000);
            }
            
            var visibility = rapidDtrEnabled ? Visibility.Visible : Visibility.Collapsed;
            LastSyncText.Visibility = visibility;
            SyncNowButton.Visibility = visibility;

            // Both sources fall back to DateTime.MinValue when the model or the device details are
            // null, which leads to InitialSyncRequired below.
            var lastSync = isStcMode
                ? tunnelModel?.GetEnrolledDeviceDetails()?.LastUpdateTime ?? DateTime.MinValue
                : tunnelModel?.GetLastSyncTime() ?? DateTime.MinValue;

            // Only when isTunVpnMode is set outside STC mode, a time of unspecified kind is taken
            // as UTC and converted to local time. For example, 10:00 unspecified becomes 12:00 in
            // a UTC+2 zone.
            if (!isStcMode && isTunVpnMode && lastSync.Kind == DateTimeKind.Unspecified && lastSync != DateTime.MinValue)
            {
                lastSync = DateTime.SpecifyKind(lastSync, DateTimeKind.Utc).ToLocalTime();
            }

            if (lastSync == DateTime.MinValue)
            {
                viewModel.LastSyncDisplay = TunnelUI.Resources.ResourceManager.GlobalizationResourceManager
                    .GetValue("InitialSyncRequired");
                return;
            }

            // The relative text is split on spaces. With two or more parts, the first part is kept
            // as it is and the second is localized as a key, so "3 hours ago" becomes "3" plus the
            // localized "hours", and later words are dropped. A single word is localized as a
            // whole.
            var relativeTime = VPNUtils.Utilities.ToRelativeDatetime(lastSync);
            Log4Net.GetLogger().InfoLog("Last Sync Time: {0}", relativeTime);
            
            if (!string.IsNullOrWhiteSpace(relativeTime))
            {
                var values = relativeTime.Split(' ');

                viewModel.LastSyncDisplay = values is { Length: > 1 }
                    ? $"{values[0]} {TunnelUI.Resources.ResourceManager.GlobalizationResourceManager.GetValue(values[1])}"
                    : TunnelUI.Resources.ResourceManager.GlobalizationResourceManager.GetValue(relativeTime);
            }
            else
            {
                // Empty or whitespace relative text shows the generic error instead of a time.
                viewModel.LastSyncDisplay = TunnelUI.Resources.ResourceManager.GlobalizationResourceManager
                    .GetValue("ErrorOccurred");
            }
        }

    }
}
