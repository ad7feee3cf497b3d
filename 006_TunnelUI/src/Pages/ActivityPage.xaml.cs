/*
 * Backs a page that shows the tunnel switch, a profile picker, a searchable list of recent
 * activity and a readable tunnel uptime. The constructor syncs the switch from the view model,
 * subscribes to its ConnectionStatus changes, works out the first uptime text and starts a
 * background fetch of activity. Uptime is measured from lastConnectedTime, a UTC instant read from
 * the service's IPC client when the status is connected and cleared on any other status. Fetched
 * items replace the view model's RecentActivity, and ApplyFilter copies the items that match the
 * search box into its FilteredActivity collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TunnelUI.Model;
using TunnelUI.Resources.ResourceManager;
using TunnelUI.ViewModel;
using VPNCommon;
using VPNUtils;

namespace TunnelUI.Pages
{
    public partial class ActivityPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, yet reassigned by every constructor call, so all instances share whichever
        /// logger was fetched last.
        /// </summary>
        private static Log4Net Logger { get; set; }
        private System.Windows.Threading.DispatcherTimer activityRefreshTimer;
        private BradaDorViewModel viewModel;
        /// <summary>
        /// Callback from the page's owner; it runs after the switch has written its new state into
        /// the view model.
        /// </summary>
        private readonly Action toggleTunnel;
        private string tunnelUpTime;
        /// <summary>
        /// UTC instant the tunnel connected, or null while it is not connected; every uptime text
        /// is computed from it.
        /// </summary>
        private DateTime? lastConnectedTime;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when the text actually differs, so an unchanged uptime
        /// causes no rebinding.
        /// </summary>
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

        public ActivityPage(BradaDorViewModel viewModel, Action toggleTunnel)
        {
            Logger = Log4Net.GetLogger();
            InitializeComponent();
            this.viewModel = viewModel;
            this.toggleTunnel = toggleTunnel;
            this.DataContext = viewModel;

            // Runs first so the switch reflects the service's tunnel state before the page shows
            // anything else.
            SyncIsTunnelEnabledFromModel();

            // Subscribes to the view model here, so from now on status changes update the uptime.
            InitializeUptime();

            // RefreshActivity is async void, so the constructor returns before the activity items
            // arrive.
            RefreshActivity();
        }

        private void InitializeUptime()
        {
            try
            {
                if (viewModel != null)
                {
                    viewModel.PropertyChanged += ViewModelOnPropertyChanged;
                }

                // A null view model counts as disconnected, which gives the disconnected
                // text.
                if ((viewModel != null ? viewModel.ConnectionStatus : VPN_STATE.VPN_DISCONNECTED) == VPN_STATE.VPN_CONNECTED)
                {
                    // The start time comes from the service, so the uptime covers time connected
                    // before this page existed.
                    lastConnectedTime = GetConnectedSinceFromService();
                    UpdateUptime();
                }
                else
                {
                    lastConnectedTime = null;
                    TunnelUpTime = GlobalizationResourceManager.GetValue("ConnectionDisconnected");
                }
            }
            catch (Exception)
            {
                TunnelUpTime = GlobalizationResourceManager.GetValue("ConnectionDisconnected");
            }
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BradaDorViewModel.ConnectionStatus))
            {
                try
                {
                    if ((viewModel != null ? viewModel.ConnectionStatus : VPN_STATE.VPN_DISCONNECTED) == VPN_STATE.VPN_CONNECTED)
                    {
                        // Kept once known, so repeated ConnectionStatus notifications while still
                        // connected do not restart the count.
                        if (!lastConnectedTime.HasValue)
                        {
                            lastConnectedTime = GetConnectedSinceFromService();
                        }
                        UpdateUptime();
                    }
                    else
                    {
                        lastConnectedTime = null;
                        TunnelUpTime = GlobalizationResourceManager.GetValue("ConnectionDisconnected");
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorLog("ViewModelOnPropertyChanged uptime update failed:{0}", ex);
                }
            }
        }

        /// <summary>
        /// Returns the UTC start reported by the service. DateTime.MinValue means it has none, and
        /// that case, a missing client or a thrown exception all fall back to the current UTC time,
        /// so the uptime starts at zero.
        /// </summary>
        private DateTime GetConnectedSinceFromService()
        {
            try
            {
                var ipc = viewModel?.GetTunnelIpcClient();
                if (ipc != null)
                {
                    var since = ipc.GetConnectedSinceUtc();
                    if (since != DateTime.MinValue)
                    {
                        return since;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("GetConnectedSinceFromService Exception:{0}", ex);
            }

            return DateTime.UtcNow;
        }

        private void UpdateUptime()
        {
            if (!lastConnectedTime.HasValue)
            {
                TunnelUpTime = GlobalizationResourceManager.GetValue("ConnectionDisconnected");
                return;
            }

            // A negative span means the reported start is later than the local clock; this case
            // shows the disconnected text rather than a negative time.
            var elapsed = DateTime.UtcNow - lastConnectedTime.Value;
            if (elapsed.TotalSeconds < 0)
            {
                TunnelUpTime = GlobalizationResourceManager.GetValue("ConnectionDisconnected");
                return;
            }

            // Under a minute, only whole seconds are shown: 45.7 s truncates to "45 seconds", and
            // 1 s gives "1 second".
            if (elapsed.TotalMinutes < 1)
            {
                var seconds = Math.Max(0, (int)elapsed.TotalSeconds);
                TunnelUpTime = string.Format("{0} second{1}", seconds, seconds == 1 ? string.Empty : "s");
                return;
            }

            // From one minute on, only the day, hour and minute components are used and seconds
            // are dropped, with zero parts left out: 1 day, 0 h, 5 min, 30 s gives "1 day, 5
            // minutes".
            var days = elapsed.Days;
            var hours = elapsed.Hours;
            var minutes = elapsed.Minutes;
            var parts = new List<string>();
            if (days > 0)
            {
                parts.Add(string.Format("{0} day{1}", days, days == 1 ? string.Empty : "s"));
            }
            if (hours > 0)
            {
                parts.Add(string.Format("{0} hour{1}", hours, hours == 1 ? string.Empty : "s"));
            }
            if (minutes > 0)
            {
                parts.Add(string.Format("{0} minute{1}", minutes, minutes == 1 ? string.Empty : "s"));
            }
            TunnelUpTime = parts.Count > 0 ? string.Join(", ", parts) : "0 minutes";
        }

        private void SyncIsTunnelEnabledFromModel()
        {
            try
            {
                // Any failure is swallowed and IsTunnelEnabled keeps its previous value.
                var tunnelState = viewModel.GetTunnelState();
                viewModel.IsTunnelEnabled = (tunnelState == TUNNEL_STATE.ENABLED);
            }
            catch
            {
            }
        }

        private async void RefreshActivity()
        {
            try
            {
                // The fetch runs on a worker thread. The await resumes on the UI thread, so the
                // collection assignments below happen where WPF allows them.
                var items = await Task.Run(() => viewModel.GetRecentActivity());
                // The search box text is applied again, so the filtered list matches what is
                // already typed. If anything fails, the previous lists are kept.
                viewModel.RecentActivity = new ObservableCollection<RecentActivityItem>(items);
                ApplyFilter(SearchTextBox?.Text);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The switch asks the view model for the guarded toggle, then lets the window rebuild its
        /// tray menu.
        /// </summary>
        private void TunnelToggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            viewModel.IsTunnelEnabled = TunnelToggleSwitch.IsChecked == true;
            toggleTunnel();
        }

        /// <summary>
        /// Fills the profile switcher each time the page is shown.
        /// </summary>
        private void ActivityPage_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshProfiles();
        }

        /// <summary>
        /// Only a pick of a profile other than the active one (the entry with the image) switches.
        /// Refilling the list clears the selection and then selects the active entry; both land
        /// here and switch nothing.
        /// </summary>
        private void GatewayComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GatewayComboBox.SelectedItem is ProfileFriendlyNameModel profile && profile.Image == null)
            {
                try
                {
                    viewModel.SetActiveProfile(profile.Text);
                }
                catch (Exception ex)
                {
                    Logger.ErrorLog("SetActiveProfile failed:{0}", ex);
                }
                // Refilled whatever the result, so the list shows the profile the service has
                // active.
                RefreshProfiles();
            }
        }

        private void RefreshProfiles()
        {
            // Rebuilds the entries and then selects the one with an image, which is the active
            // profile, or nothing if no entry has an image.
            viewModel.InitProfilesFriendlyNames();
            GatewayComboBox.SelectedItem = viewModel.ProfileFriendlyNameModels.FirstOrDefault(x => x.Image != null);
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ApplyFilter(SearchTextBox.Text);
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyFilter(SearchTextBox.Text);
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshActivity();
        }

        private void ApplyFilter(string search)
        {
            if (viewModel.RecentActivity == null)
            {
                return;
            }

            string keyword = (search ?? string.Empty).Trim().ToLower();
            // A blank or whitespace search shows every item. Otherwise the match is a
            // case-insensitive substring test on Destination, and items with an empty Destination
            // drop out; for example " Host " becomes "host" and matches "Mail.Host".
            var source = string.IsNullOrEmpty(keyword) ? viewModel.RecentActivity : new ObservableCollection<RecentActivityItem>(viewModel.RecentActivity.Where(x => !string.IsNullOrEmpty(x.Destination) && x.Destination.ToLower().Contains(keyword)));

            // The same collection instance is cleared and refilled rather than replaced, so
            // anything that holds a reference to it sees the change.
            viewModel.FilteredActivity.Clear();
            foreach (var item in source)
            {
                viewModel.FilteredActivity.Add(item);
            }
        }
    }
}
