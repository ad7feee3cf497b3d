/*
 * Shows tunnel status in a tray-based window by polling a tunnel service over IPC and publishing
 * the results through data-bound properties. The constructor picks a gRPC client or a
 * channel-based IPC client from isTunVpnMode, builds the model on top of it, and loads a first
 * snapshot. BackgroundUpdatePolling then loops every 1.5 s: UpdateTunnelUI refreshes the model on
 * the worker thread and writes plain backing fields, and each field is then re-assigned on the UI
 * thread through ViewContext so that PropertyChanged fires there. A toggle lock
 * (isToggleInProgress, toggleTargetEnable, toggleLockStartedUtc) is shared by the IsTunnelEnabled
 * setter, ToggleTunnelGuarded and UpdateTunnelUI. In gRPC mode a self-rescheduling timer also
 * checks for a captive portal. ViewContext and CloseAction must be assigned before polling starts,
 * and OnWindowClosing ends both loops and releases the IPC client.
 */
using IPCInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using TunnelUI.IPC;
using TunnelUI.Model;
using TunnelUI.View;
using VPNCommon;
using VPNCommon.CaptivePortal;
using VPNUtils;

namespace TunnelUI.ViewModel
{
    /// <summary>
    /// The public setters raise PropertyChanged on whatever thread assigns them. The polling loop
    /// therefore assigns them only inside ViewContext.Send, while UpdateTunnelUI writes the backing
    /// fields directly.
    /// </summary>
    public class BradaDorViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised at the end of every UpdateApplicationDetails call, even when the list did not
        /// change, so handlers run once per polling pass.
        /// </summary>
        public event EventHandler ApplicationAccessItemsChanged;
        /// <summary>
        /// Pause after each full polling pass. The real period is longer, because every pass also
        /// waits for all of its synchronous Send calls.
        /// </summary>
        private const int UpdateRateMilliseconds = 1500;
        /// <summary>
        /// Upper bound for the toggle lock. It is only checked inside UpdateTunnelUI, so the lock
        /// can outlast 10 s by up to one polling pass, about 11.5 s or more.
        /// </summary>
        private const int ToggleLockTimeoutSeconds = 10;
        private readonly ResourceManager resourceManager;
        /// <summary>
        /// These four fields are written on the polling thread without notification. They reach the
        /// bindings only when the loop re-assigns them through their setters on ViewContext.
        /// </summary>
        private VPN_STATE connectionStatus;
        private PROFILE_CONF_STATUS configurationStatus;
        private string connectionStatusLabel;
        private string connectionStatusDescription;

        private string applicationHeader;
        private ObservableCollection<TunnelApplication> applicationAccessList;
        private ObservableCollection<ProfileFriendlyNameModel> profileFriendlyNameModels;
        /// <summary>
        /// Its CheckSAMLRedirectRequest is called once per polling pass.
        /// </summary>
        private SamlWindowWebView2 samlWindowWebView2;
        /// <summary>
        /// Only created in TunVpn mode and null otherwise, which is why
        /// PostCaptivePortalAuthenticationHandling uses null-conditional access on it.
        /// </summary>
        private CaptivePortalWebView captivePortalWebView;
        private CaptivePortalDetector captivePortalDetector;
        private bool isTunVpnMode;
        /// <summary>
        /// Holds the teardown of whichever client the constructor created: Dispose for the gRPC
        /// client, or channel unregistration for the other one. OnWindowClosing calls it.
        /// </summary>
        private Action unregisterIpc;
        /// <summary>
        /// Only created in TunVpn mode. In the other mode it stays null, so OnWindowClosing stops
        /// and disposes it through null-conditional calls.
        /// </summary>
        private System.Timers.Timer captivePortalTimer;
        /// <summary>
        /// Follows the daemon's TunnelState on every poll, except while the toggle lock is held.
        /// During the lock it keeps the value the user just chose.
        /// </summary>
        private bool isTunnelEnabled;
        /// <summary>
        /// Volatile because the UI thread (setter), the polling task (release) and the Task.Run
        /// worker (release on error) all read or write it.
        /// </summary>
        private volatile bool isToggleInProgress;
        /// <summary>
        /// Target and start time of the current toggle. UpdateTunnelUI uses them to decide whether
        /// the requested state was reached or the lock expired.
        /// </summary>
        private bool toggleTargetEnable;
        private DateTime toggleLockStartedUtc;

        /// <summary>
        /// Ends with a synchronous UpdateTunnelUI and discards its result. This fills every backing
        /// field before the view binds, and the first polling pass then sees no status change, so
        /// no toast is shown for the state found at startup.
        /// </summary>
        public BradaDorViewModel(NotifyIcon trayIcon, EvviNoTunnelUI.View.TunnelUIContainerWindow view, bool isTunVpnMode, string key)
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            // The window title comes from the entry assembly's product attribute, not from a
            // resource.
            WindowTitle = entryAssembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
            TrayIcon = trayIcon;
            Tunnelview = view;
            Logger = Log4Net.GetLogger();
            this.isTunVpnMode = isTunVpnMode;
            this.captivePortalDetector = new CaptivePortalDetector();
            if (this.isTunVpnMode)
            {
                // gRPC mode: the client itself is both the controller and the thing disposed on
                // close.
                var grpcTunnelService = new TunnelGrpcClient(key);
                this.unregisterIpc = grpcTunnelService.Dispose;
                TunnelIpcClient = grpcTunnelService;
                // The captive-portal view and timer exist only in this mode. The timer's first
                // tick comes 5 s after this call.
                this.captivePortalWebView = new CaptivePortalWebView(TunnelIpcClient);
                this.StartCaptivePortalTimer();

                Logger.InfoLog("Initialized grpc client");
            }
            else
            {
                // Channel mode: the controller comes from the registered channel, and closing
                // unregisters that channel.
                var tunnelService = new TunnelIpcClient(key);
                this.unregisterIpc = tunnelService.UnRegisterIpcClientChannel;
                TunnelIpcClient = tunnelService.GetIPCController();
            }

            // The model gets both the IPC controller and this view model. All later state reads go
            // through it.
            TunnelModel = new BradaDorModel(TunnelIpcClient, this);
            samlWindowWebView2 = new SamlWindowWebView2(TunnelIpcClient, trayIcon, view, TunnelModel, isTunVpnMode);

            applicationAccessList = new ObservableCollection<TunnelApplication>();
            profileFriendlyNameModels = new ObservableCollection<ProfileFriendlyNameModel>();
            // ApplicationAccessItems is the scratch map that TranslateTrafficRules rebuilds on
            // each poll. ApplicationAccessList is the bound collection, reconciled from it by
            // UpdateApplicationDetails. The default comparer makes path keys case-sensitive.
            ApplicationAccessItems = new Dictionary<string, TunnelApplication>();

            AboutButtonCommand = new RelayCommand(AboutTunnelWindow);
            AboutDiagnosticCommand = new RelayCommand(AboutDiagnosticWindow);
            // Every status text is looked up by key here. ResourceManager.GetString returns null
            // for a missing key, and the trusted-network label relies on that for its fallback.
            resourceManager = new ResourceManager("TunnelUI.Properties.Resources", Assembly.GetExecutingAssembly());

            // This only writes backing fields and raises no notifications. Bindings pick up the
            // values when they first read the getters.
            UpdateTunnelUI();
        }

        /// <summary>
        /// Synchronization context of the UI thread. The polling loop and the toggle worker marshal
        /// through it with blocking Send calls. It is not set here, and the polling loop uses it
        /// without a null check.
        /// </summary>
        public SynchronizationContext ViewContext { get; set; }
        public RelayCommand AboutDiagnosticCommand { get; set; }
        public RelayCommand AboutButtonCommand { get; set; }
        public BradaDorModel TunnelModel { get; set; }
        /// <summary>
        /// Invoked from the polling loop when the model reports exit. It runs on the dispatcher
        /// when called off the UI thread.
        /// </summary>
        public Action CloseAction { get; set; }
        public EvviNoTunnelUI.View.TunnelUIContainerWindow Tunnelview { get; set; }
        /// <summary>
        /// Keyed by application path. In full-tunnel mode it holds a single entry under "*".
        /// </summary>
        public IDictionary<string, TunnelApplication> ApplicationAccessItems { get; set; }
        public string WindowTitle { get; }
        private string connectionName;
        /// <summary>
        /// Like most setters here, this one notifies even when the value is unchanged. The polling
        /// loop re-assigns the value on every pass, so bindings refresh every cycle.
        /// </summary>
        public string ConnectionName
        {
            get { return connectionName; }
            set
            {
                connectionName = value;
                NotifyPropertyChanged("ConnectionName");
            }
        }

        /// <summary>
        /// Replacing the whole collection, as the sort step in UpdateApplicationDetails does,
        /// raises a notification so that bindings attach to the new instance.
        /// </summary>
        public ObservableCollection<TunnelApplication> ApplicationAccessList
        {
            get { return applicationAccessList; }
            set
            {
                applicationAccessList = value;
                NotifyPropertyChanged("ApplicationAccessList");
            }
        }

        public ObservableCollection<ProfileFriendlyNameModel> ProfileFriendlyNameModels
        {
            get { return profileFriendlyNameModels; }
            set
            {
                profileFriendlyNameModels = value;
                NotifyPropertyChanged("ProfileFriendlyNameModels");
            }
        }

        public VPN_STATE ConnectionStatus
        {
            get { return connectionStatus; }
            set
            {
                connectionStatus = value;
                NotifyPropertyChanged("ConnectionStatus");
            }
        }

        public PROFILE_CONF_STATUS ConfigurationStatus
        {
            get { return configurationStatus; }
            set
            {
                configurationStatus = value;
                NotifyPropertyChanged("ConfigurationStatus");
            }
        }

        public string ConnectionStatusLabel
        {
            get { return connectionStatusLabel; }
            set
            {
                connectionStatusLabel = value;
                NotifyPropertyChanged("ConnectionStatusLabel");
            }
        }
        
        public string ApplicationHeader
        {
            get { return applicationHeader; }
            set
            {
                applicationHeader = value;
                NotifyPropertyChanged("ApplicationHeader");
            }
        }

        public string ConnectionStatusDescription
        {
            get { return connectionStatusDescription; }
            set
            {
                // Line breaks are folded into spaces so the description stays on one line. The
                // "\r\n" pair is replaced first so it becomes one space: "a\r\nb" gives "a b", not
                // "a  b".
                connectionStatusDescription = value?.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

                // The check uses the raw incoming value, compared without regard to case, and
                // switches the two layout properties before the description change is announced.
                if (string.Equals(value, "Disabled", StringComparison.OrdinalIgnoreCase))
                {
                    // Hide the "Status:"(Label) row
                    ConnectionStatusLabelVisibility = Visibility.Collapsed;

                    // Span the grid such that the "Connection Status:"(Value) row uses the freed-up space
                    ConnectionStatusDescriptionRow = 0;
                }
                else
                {
                    // Restore the "Status:"(Label) row
                    ConnectionStatusLabelVisibility = Visibility.Visible;

                    // Restore the span of the "Connection Status:"(Value) row
                    ConnectionStatusDescriptionRow = 1;
                }

                NotifyPropertyChanged("ConnectionStatusDescription");
            }
        }

        /// <summary>
        /// A set during the lock returns without notifying. The polling loop raises IsTunnelEnabled
        /// on every pass, so bindings re-read the unchanged field shortly after.
        /// </summary>
        public bool IsTunnelEnabled
        {
            get => this.isTunnelEnabled;
            set
            {
                // While a toggle is running in the daemon, keep the checkbox disabled and ignore user-driven toggles.
                if (this.isToggleInProgress)
                {
                    // Ignore set until lock clears
                    return;
                }

                // Only a real change starts a toggle, so assigning the current value again sends
                // nothing to the daemon.
                if (this.isTunnelEnabled != value)
                {
                    this.isTunnelEnabled = value;
                    NotifyPropertyChanged(nameof(IsTunnelEnabled));
                    // Asynchronous trigger; the UI is re-enabled once the daemon reports the
                    // requested state or the lock times out (see UpdateTunnelUI)
                    this.ToggleTunnelGuarded(value);
                }
            }
        }

        /// <summary>
        /// Computed on each read, with no backing field. It is false when the model is missing,
        /// when the model's TunnelToggleMenu flag is off, or while a toggle is locked.
        /// ToggleTunnelGuarded and every polling pass notify it explicitly.
        /// </summary>
        public bool IsToggleEnabled
        {
            get
            {
                var tunnelToggleMenuFlag = this.TunnelModel != null && this.TunnelModel.TunnelToggleMenu;
                return tunnelToggleMenuFlag && !this.isToggleInProgress;
            }
        }
        public bool IsToggleInProgress => this.isToggleInProgress;

        private Visibility connectionStatusLabelVisibility;
        /// <summary>
        /// Unlike most setters in this class, these two notify only on an actual change, so the
        /// per-pass description re-assignment does not re-announce layout.
        /// </summary>
        public Visibility ConnectionStatusLabelVisibility
        {
            get => this.connectionStatusLabelVisibility;
            set
            {
                if (this.connectionStatusLabelVisibility != value)
                {
                    this.connectionStatusLabelVisibility = value;
                    NotifyPropertyChanged(nameof(ConnectionStatusLabelVisibility));
                }
            }
        }

        /// <summary>
        /// Starts at 1, the row used for any description other than "Disabled".
        /// </summary>
        private int connectionStatusDescriptionRow = 1;
        public int ConnectionStatusDescriptionRow
        {
            get => this.connectionStatusDescriptionRow;
            set
            {
                if (this.connectionStatusDescriptionRow != value)
                {
                    this.connectionStatusDescriptionRow = value;
                    NotifyPropertyChanged(nameof(ConnectionStatusDescriptionRow));
                }
            }
        }

        /// <summary>
        /// Static and re-assigned by each constructor, so every instance shares one logger.
        /// </summary>
        private static Log4Net Logger { get; set; }

        private NotifyIcon TrayIcon { get; }
        private IIPCController TunnelIpcClient { get; }
        /// <summary>
        /// Set by OnWindowClosing. The polling loop and the captive-portal timer's finally block
        /// both test it to stop rescheduling.
        /// </summary>
        private bool Exited { get; set; }

        private ObservableCollection<RecentActivityItem> recentActivity;

        public ObservableCollection<RecentActivityItem> RecentActivity
        {
            get { return this.recentActivity; }
            set
            {
                this.recentActivity = value;
                NotifyPropertyChanged("RecentActivity");
            }
        }

        /// <summary>
        /// Collapsed only when the model exists and its HideAccessPane is set, otherwise visible.
        /// The polling loop re-raises it every pass because nothing else announces model changes.
        /// </summary>
        public Visibility ActivityListVisibility =>
            this.TunnelModel != null && this.TunnelModel.HideAccessPane ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Reverses the client's list in place with List.Reverse before returning it, so [a, b, c]
        /// comes back as [c, b, a]. A null or empty result, or any exception (logged), yields a new
        /// empty list.
        /// </summary>
        public List<RecentActivityItem> GetRecentActivity()
        {
            try
            {
                var recentActivity = this.TunnelIpcClient.GetRecentActivity();

                if (recentActivity != null && recentActivity.RecentActivityList != null && recentActivity.RecentActivityList.Any())
                {
                    recentActivity.RecentActivityList.Reverse();
                    return recentActivity.RecentActivityList;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, "GetRecentActivity");
            }

            return new List<RecentActivityItem>();
        }

        public IIPCController GetTunnelIpcClient()
        {
            return this.TunnelIpcClient;
        }

        public bool IsTunVpnMode => this.isTunVpnMode;

        public ObservableCollection<RecentActivityItem> FilteredActivity { get; set; } = new ObservableCollection<RecentActivityItem>();

        /// <summary>
        /// Starts one endless loop on the thread pool, and each call starts another. Only the close
        /// step has a try block inside the loop, so any other exception ends the loop.
        /// </summary>
        public void BackgroundUpdatePolling()
        {
            Task.Factory.StartNew(() =>
            {
                while (this.Exited == false)
                {
                    var isTunnelStatusChanged = this.UpdateTunnelUI();

                    // Read before the exit check, but used only at the end of the pass to decide
                    // on a toast.
                    var desktopNotificationFlag = this.TunnelModel.GetDesktopNotificationFlag();

                    this.samlWindowWebView2.CheckSAMLRedirectRequest();
                    //App Exited by user. So No need to rerun.
                    if (this.TunnelModel.GetExitStatus() == true)
                    {
                        Logger.DebugLog("Shutting down the application");

                        try
                        {
                            if (System.Windows.Application.Current.Dispatcher != null && !System.Windows.Application.Current.Dispatcher.CheckAccess())
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(CloseAction);
                            }
                            else
                            {
                                CloseAction();
                            }

                            break;
                        }
                        catch (Exception e)
                        {
                            Logger.ErrorLog("Error invoking main thread: {0}", e);
                        }
                    }

                    // Each Send assigns a field to its own property. The value is unchanged, but
                    // the setter now runs on the UI thread and raises PropertyChanged there. Send
                    // blocks, so the steps run in this order, one after another.
                    this.ViewContext.Send(x => ConfigurationStatus = configurationStatus, null);
                    this.ViewContext.Send(x => NotifyPropertyChanged(nameof(IsTunnelEnabled)), null);
                    this.ViewContext.Send(x => NotifyPropertyChanged(nameof(IsToggleEnabled)), null);
                    this.ViewContext.Send(x => ConnectionName = connectionName, null);
                    this.ViewContext.Send(x => ConnectionStatus = connectionStatus, null);
                    this.ViewContext.Send(x => ConnectionStatusLabel = connectionStatusLabel, null);
                    // Re-assigning the description also re-runs its "Disabled" layout check
                    // against the latest text.
                    this.ViewContext.Send(x => ConnectionStatusDescription = connectionStatusDescription, null);
                    this.ViewContext.Send(x => ApplicationHeader = applicationHeader, null);
                    // Runs on the UI thread because it mutates the bound ObservableCollection. It
                    // runs after UpdateTunnelUI has finished rebuilding ApplicationAccessItems.
                    this.ViewContext.Send(x => this.UpdateApplicationDetails(), null);
                    this.ViewContext.Send(x => NotifyPropertyChanged(nameof(ActivityListVisibility)), null);
                    // The tray tooltip shows the same label as the window.
                    this.ViewContext.Send(x => this.TrayIcon.Text = connectionStatusLabel, null);
                    this.ViewContext.Send(x => UpdateTrayIcon(), null);
                    // A toast is shown only on the pass where the status newly became Connected,
                    // and only if the model's desktop-notification flag is set.
                    if (isTunnelStatusChanged && desktopNotificationFlag)
                    {
                        this.ToastNotification();
                    }

                    Thread.Sleep(UpdateRateMilliseconds);
                }
            });
        }

        /// <summary>
        ///     Get states from data layer and update view
        /// </summary>
        /// <returns>
        ///     true:  The status has changed and the new status is "Connected"
        ///     false: Otherwise
        /// </returns>
        public bool UpdateTunnelUI()
        {
            // The model refresh comes first, and TranslateTrafficRules runs right after
            // GetTrafficRules because it reads the freshly loaded TunnelTrafficRules.
            bool isTunnelStatusChangedToConnected = false;

            this.TunnelModel.GetConnectionStatus();
            this.TunnelModel.GetLogLevel();
            this.TunnelModel.GetConfigurationStatus();
            this.TunnelModel.GetTrafficRules();
            this.TranslateTrafficRules();
            this.TunnelModel.GetKernelTracingConfig();
            this.TunnelModel.GetTunnelState();
            this.TunnelModel.GetToggleTunnelConfig();
            this.TunnelModel.GetHideAccessPaneConfig();
            this.TunnelModel.GetKernelTraceStatus();
            this.GetConnectionName();

            // Has the Tunnel Status changed to Connected ?
            if (this.connectionStatus != this.TunnelModel.TunnelConnectionStatus &&
                this.TunnelModel.TunnelConnectionStatus == VPN_STATE.VPN_CONNECTED)
            {
                isTunnelStatusChangedToConnected = true;
            }

            if (this.isToggleInProgress)
            {
                // Clear lock once daemon state reached target, or after timeout safeguard
                var actual = this.TunnelModel.TunnelConnectionStatus; // current daemon view
                // Example: enabling at t=0 while the daemon reports CONNECTING at 1.5 s keeps the
                // lock; CONNECTED at 3 s releases it. If the daemon stays DISCONNECTED or
                // CONNECTING, only the 10 s timeout releases it.
                var reached = this.toggleTargetEnable ? actual == VPN_STATE.VPN_CONNECTED : actual == VPN_STATE.VPN_DISCONNECTED;
                var timedOut = (DateTime.UtcNow - this.toggleLockStartedUtc).TotalSeconds >= ToggleLockTimeoutSeconds;
                if (reached || timedOut)
                {
                    this.isToggleInProgress = false;
                }
            }
            if (!this.isToggleInProgress)
            {
                // Once unlocked, the checkbox value follows the daemon's TunnelState. On the pass
                // that releases the lock, this already applies the daemon's value.
                this.isTunnelEnabled = this.TunnelModel.TunnelState == TUNNEL_STATE.ENABLED;
            }

            this.connectionStatus = this.TunnelModel.TunnelConnectionStatus;
            this.configurationStatus = this.TunnelModel.TunnelConfigurationStatus;
            // The tray menu is rebuilt from the polling thread on every pass.
            this.Tunnelview.UpdateSysTray();

            // Any configuration status other than SUCCESS, including combined flag values, uses
            // the not-configured texts.
            if (this.TunnelModel.TunnelConfigurationStatus != PROFILE_CONF_STATUS.SUCCESS)
            {
                this.UpdateNotConfiguredState();
            }
            else
            {
                this.UpdateConfiguredState();
            }

            return isTunnelStatusChangedToConnected;
        }

        /// <summary>
        /// Does nothing while the label is still null. Otherwise it shows the current label as a
        /// balloon with a 1000 ms timeout argument.
        /// </summary>
        public void ToastNotification()
        {
            if (this.connectionStatusLabel != null)
            {
                this.TrayIcon.BalloonTipText = this.connectionStatusLabel;
                this.TrayIcon.ShowBalloonTip(1000);
            }
        }

        /// <summary>
        /// Exited is set first so that the polling loop and the timer's finally block stop
        /// rescheduling. Then the timer (only present in TunVpn mode) is stopped and the IPC client
        /// released.
        /// </summary>
        public void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Exited = true;
            this.captivePortalTimer?.Stop();
            this.captivePortalTimer?.Dispose();
            this.unregisterIpc();
        }

        public bool UpdateLogLevel(LOG_LEVEL nLevel)
        {
            return this.TunnelModel.SetLogLevel(nLevel);
        }

        /// <summary>
        /// Item1 is the list of profile names and Item2 the active one, as
        /// InitProfilesFriendlyNames reads them.
        /// </summary>
        public Tuple<List<string>, string> GetProfileFriendlyNames()
        {
            return this.TunnelIpcClient.GetProfileFriendlyNames();
        }

        public bool SetActiveProfile(string profileFriendlyName)
        {
            return this.TunnelIpcClient.SetActiveProfile(profileFriendlyName);
        }

        public KERNEL_TRACE_STATE StartStopKernelTrace(bool bStartStop)
        {
            return this.TunnelModel.StartKernelTrace(bStartStop);
        }

        /// <summary>
        /// Refreshes the model's trace status before reading it, so the caller never gets a stale
        /// polling value.
        /// </summary>
        public KERNEL_TRACE_STATE GetKernelTraceState()
        {
            this.TunnelModel.GetKernelTraceStatus();
            return this.TunnelModel.KernelTracerStarted;
        }

        /// <summary>
        /// Synchronous and waits for the model. The checkbox path uses ToggleTunnelGuarded instead
        /// so the UI thread is not held.
        /// </summary>
        public TUNNEL_STATE ToggleTunnel(bool bEnableDisable)
        {
            return this.TunnelModel.ToggleTunnel(bEnableDisable);
        }

        /// <summary>
        /// Asynchronously asks the daemon to enable or disable the tunnel and keeps the toggle locked
        /// until UpdateTunnelUI sees the requested state, the lock times out, or the request fails.
        /// </summary>
        public void ToggleTunnelGuarded(bool bEnableDisable)
        {
            try
            {
                // Target and start time are written before the volatile flag. A poll that sees the
                // flag set therefore reads the matching target and time.
                this.toggleTargetEnable = bEnableDisable;
                this.toggleLockStartedUtc = DateTime.UtcNow;
                this.isToggleInProgress = true; 
                // Raised right after locking so the bound toggle greys out immediately instead of
                // at the next poll.
                NotifyPropertyChanged(nameof(IsToggleEnabled));
                this.Tunnelview?.UpdateSysTray();

         
                // Only an ERROR result releases the lock here. Any other result leaves the release
                // to UpdateTunnelUI, which waits for the daemon to reach the target state or for
                // the timeout.
                Task.Run(() =>
                {
                    try
                    {
                        var result = this.ToggleTunnel(bEnableDisable);
                        if (result == TUNNEL_STATE.ERROR)
                        {
                            Logger.ErrorLog("ToggleTunnelGuarded: ToggleTunnel returned ERROR");
                            // Unlock immediately on error
                            this.isToggleInProgress = false;
                            // If ViewContext is null the notification is skipped, and the
                            // refreshed state shows up at the next poll.
                            this.ViewContext?.Send(x =>
                            {
                                NotifyPropertyChanged(nameof(IsToggleEnabled));
                                this.Tunnelview?.UpdateSysTray();
                            }, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "ToggleTunnelGuarded async");
                        // This path unlocks without notifying, so IsToggleEnabled is re-read only
                        // on the next polling pass.
                        this.isToggleInProgress = false;
                    }
                });
            }
            catch (Exception e)
            {
                // Covers the synchronous part: notification handlers, the tray refresh and
                // scheduling the task. isTunnelEnabled keeps the user's value until the next poll
                // resets it from the daemon.
                Logger.LogException(e, "ToggleTunnelGuarded");
                this.isToggleInProgress = false; 
            }
        }

        public TUNNEL_STATE GetTunnelState()
        {
            this.TunnelModel.GetTunnelState();
            return this.TunnelModel.TunnelState;
        }

        /// <summary>
        /// The list is replaced only when a non-empty name list arrives; a null or empty result
        /// leaves the current entries. The profile matching Item2, compared without regard to case,
        /// gets the green icon, and a null Item2 marks none. Exceptions are logged.
        /// </summary>
        public void InitProfilesFriendlyNames()
        {
            try
            {
                var profileFriendlyNameList = this.GetProfileFriendlyNames();

                if (profileFriendlyNameList != null && profileFriendlyNameList.Item1 != null && profileFriendlyNameList.Item1.Count > 0)
                {
                    this.ProfileFriendlyNameModels.Clear();

                    foreach (var profile in profileFriendlyNameList.Item1)
                    {
                        var profileItem = new ProfileFriendlyNameModel();

                        // add image to the list where profile name is same as active name.
                        if (profile.Equals(profileFriendlyNameList.Item2, StringComparison.OrdinalIgnoreCase))
                        {
                            profileItem.Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/Icons/Tunnel - Green/Tunnel Icon - Green.png", UriKind.Relative));
                        }
                        else
                        {
                            profileItem.Image = null;
                        }

                        profileItem.Text = profile;
                        this.ProfileFriendlyNameModels.Add(profileItem);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, "InitProfilesFriendlyNames");
            }
        }

        /// <summary>
        /// Same rule as the tray icon: green only when configured and CONNECTED or CONNECTING.
        /// Example: SUCCESS with CONNECTING is green, while any other configuration status with
        /// CONNECTED is gray.
        /// </summary>
        internal static Style UpdateConnectionStatusImage(Style greenImage, Style grayImage, VPN_STATE connectionStatus, PROFILE_CONF_STATUS configurationStatus)
        {
            return (configurationStatus != PROFILE_CONF_STATUS.SUCCESS) ? grayImage :
                (connectionStatus == VPN_STATE.VPN_CONNECTED || connectionStatus == VPN_STATE.VPN_CONNECTING) ? greenImage :
                grayImage;
        }

        /// <summary>
        ///     Updates the notify icon in the system tray
        /// </summary>
        private void UpdateTrayIcon()
        {
            // Uses the backing fields, so the icon matches the last UpdateTunnelUI result even if
            // the model has moved on since.
            var greenIconConnectionStates = new[] { VPN_STATE.VPN_CONNECTED, VPN_STATE.VPN_CONNECTING };

            var shouldBeGreenIcon =
                this.configurationStatus == PROFILE_CONF_STATUS.SUCCESS &&
                greenIconConnectionStates.Contains(this.connectionStatus);

            this.TrayIcon.Icon = shouldBeGreenIcon ? Properties.Resources.ws1Tunnel : Properties.Resources.ws1TunnelGray;
        }

        /// <summary>
        /// Raises the event on the calling thread. Background callers therefore go through
        /// ViewContext.Send first.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        ///     This method modifies the connectionStatusLabel and connectionStatusDescription properties.
        /// </summary>
        private void UpdateNotConfiguredState()
        {
            // The label is always the not-configured text. The description comes from the first
            // matching branch. If no branch matches, the description keeps whatever value it had
            // before.
            this.connectionStatusLabel = resourceManager.GetString("NotConfiguredStatus");

            // HasFlag is true only when every bit of the mask is set. This branch needs both
            // CLIENT_CERT_ABSENT and SERVER_INVALID_CERT_CHAIN. Example: CLIENT_CERT_ABSENT
            // together with SERVER_CERT_ABSENT fails here and gets the server message at the next
            // branch.
            var certificateMask =
                PROFILE_CONF_STATUS.CLIENT_CERT_ABSENT |
                PROFILE_CONF_STATUS.SERVER_INVALID_CERT_CHAIN;

            var serverCertificateMask =
                PROFILE_CONF_STATUS.SERVER_INVALID_CERT_CHAIN |
                PROFILE_CONF_STATUS.SERVER_CERT_ABSENT;

            // Reached only when no server-certificate bit matched above. A status with
            // CLIENT_CERT_ABSENT alone ends up here.
            var clientCertificateMask = PROFILE_CONF_STATUS.CLIENT_CERT_ABSENT;

            // The branch order matters: the first match wins. INTERNAL_ERROR takes priority over
            // every certificate-specific message below.
            if ((this.TunnelModel.TunnelConfigurationStatus &
                 (PROFILE_CONF_STATUS.INTERNAL_ERROR |
                  PROFILE_CONF_STATUS.INTERNAL_ERROR |
                  PROFILE_CONF_STATUS.INTERNAL_ERROR)) != 0)
            {
                this.connectionStatusDescription = resourceManager.GetString("NotConfiguredDescription");
            }
            else if (this.TunnelModel.TunnelConfigurationStatus.HasFlag(certificateMask))
            {
                this.connectionStatusDescription = resourceManager.GetString("NotConfiguredCertificateDescription");
            }
            else if (this.TunnelModel.TunnelConfigurationStatus.HasFlag(serverCertificateMask) ||
                     this.TunnelModel.TunnelConfigurationStatus.HasFlag(PROFILE_CONF_STATUS.SERVER_INVALID_CERT_CHAIN) ||
                     this.TunnelModel.TunnelConfigurationStatus.HasFlag(PROFILE_CONF_STATUS.SERVER_CERT_ABSENT))
            {
                this.connectionStatusDescription = resourceManager.GetString("NotConfiguredServerCertificateDescription");
            }
            else if (this.TunnelModel.TunnelConfigurationStatus.HasFlag(clientCertificateMask))
            {
                this.connectionStatusDescription = resourceManager.GetString("NotConfiguredClientCertificateDescription");
            }
            else if ((this.TunnelModel.TunnelConfigurationStatus & (PROFILE_CONF_STATUS.DTR_INVALID | PROFILE_CONF_STATUS.DTR_EMPTY | PROFILE_CONF_STATUS.DTR_ABSENT)) != 0)
            {
                this.connectionStatusDescription = resourceManager.GetString("NotConfiguredTrafficRulesDescription");
            }
        }

        /// <summary>
        ///     This method modifies the connectionStatusLabel and connectionStatusDescription properties.
        /// </summary>
        private void UpdateConfiguredState()
        {
            // Defaults come first and are overridden below. CONNECTING keeps the default
            // description. A disconnect reason not listed in the switch keeps ConnectionMessage,
            // and any other connection state keeps both defaults.
            this.connectionStatusLabel = resourceManager.GetString("ConnectionDisconnected");
            this.connectionStatusDescription = resourceManager.GetString("ConnectionMessage");

            if (this.TunnelModel.TunnelConnectionStatus == VPN_STATE.VPN_CONNECTING)
            {
                this.connectionStatusLabel = resourceManager.GetString("ConnectionConnecting");
            }
            else if (this.TunnelModel.TunnelConnectionStatus == VPN_STATE.VPN_CONNECTED)
            {
                this.connectionStatusLabel = resourceManager.GetString("ConnectionConnected");
                // Connected shows no description at all. The empty string is still not "Disabled",
                // so the status label row stays visible.
                this.connectionStatusDescription = string.Empty;
            }
            else if (this.TunnelModel.TunnelConnectionStatus == VPN_STATE.VPN_DISCONNECTED)
            {
                switch (this.TunnelModel.TunnelDisconnectReason)
                {
                    case VPN_DISCONNECTED_REASON.VPN_SAML_AUTH_FAILED:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageSAMLAuthFailed");
                        break;
                    case VPN_DISCONNECTED_REASON.VPN_SERVER_DNS_FAILED:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageDNSFailed");
                        break;
                    case VPN_DISCONNECTED_REASON.VPN_SERVER_NOT_REACHABLE:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageServerNotReachable");
                        break;
                    case VPN_DISCONNECTED_REASON.VPN_SSL_HANDSHAKE_FAILURE:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageSSLHandshakeFailed");
                        break;
                    case VPN_DISCONNECTED_REASON.VPN_CONFIG_FETCH_FAILED:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageConfigFetchFailed");
                        break;
                    case VPN_DISCONNECTED_REASON.VPN_WHITELIST_CHECK_FAILED:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageWhiteListCheckFailed");
                        break;
                    case VPN_DISCONNECTED_REASON.MULTI_AUTH_FAILURE_BLOCKED:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageWhiteListDeviceBlocked");
                        break;
                    case VPN_DISCONNECTED_REASON.MULTI_AUTH_FAILURE_CERT_REVOKED:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageDeviceRevoked");
                        break;
                    case VPN_DISCONNECTED_REASON.MULTI_AUTH_FAILURE_API_FAILED:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageServerAPIFailure");
                        break;
                    case VPN_DISCONNECTED_REASON.VPN_DEVICE_NOT_COMPLIANT:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageDeviceNotCompliant");
                        break;
                    case VPN_DISCONNECTED_REASON.VPN_CONNECTED_TO_TRUSTED_NETWORK:
                        {
                            // The idle label falls back to the disconnected label when the
                            // resource is missing or blank, since GetString returns null for a
                            // missing key.
                            var idleLabelCandidate = resourceManager.GetString("ConnectionIdle");
                            this.connectionStatusLabel = string.IsNullOrWhiteSpace(idleLabelCandidate) ? this.resourceManager.GetString("ConnectionDisconnected") : idleLabelCandidate;
                        }
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageOnTrustedNetwork");
                        break;
                    case VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISABLED:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageTunnelDisabled");
                        break;
                    case VPN_DISCONNECTED_REASON.VPN_TUNNEL_SYSTEM_SERVICE_NOT_RUNNING:
                        this.connectionStatusDescription = resourceManager.GetString("ConnectionMessageTunnelServiceNotRunning");
                        break;
                }
            }
        }

        /// <summary>
        /// Without a friendly name, the file-name part of the path is used: "C:\Apps\tool.exe"
        /// gives "tool.exe". A name containing "WinRT" is cut at its last " - ": "Calc - WinRT"
        /// gives "Calc".
        /// </summary>
        private string GetFriendlyName(VPNCommon.Application application)
        {
            if (application.FriendlyName == null)
            {
                return System.IO.Path.GetFileName(application.Text);
            }

            if (application.FriendlyName.Contains("WinRT"))
            {
                return application.FriendlyName.Substring(0, application.FriendlyName.LastIndexOf(" - "));
            }

            return application.FriendlyName;
        }

        private void GetConnectionName()
        {
            // Stores the name in the field only. The polling loop publishes it through the
            // ConnectionName setter.
            this.connectionName = this.TunnelModel.GetConnectionName();
        }

        /// <summary>
        /// The dictionary is cleared on every call. With no rule list it stays empty and
        /// ApplicationHeader keeps its previous text. A missing mode counts as per-app, and so does
        /// any mode string that does not compare equal to FULL_TUNNEL's name. Exceptions are
        /// logged, which can leave the dictionary partly filled.
        /// </summary>
        private void TranslateTrafficRules()
        {
            try
            {
                var trafficRuleList = this.TunnelModel.TunnelTrafficRules?.TrafficRuleList;
                var tunnelMode = this.TunnelModel.TunnelTrafficRules?.TunnelMode ?? nameof(TUNNEL_MODE.PERAPP_TUNNEL);

                this.ApplicationAccessItems?.Clear();

                if (trafficRuleList == null)
                {
                    return;
                }

                var isFullTunnelMode = tunnelMode.CompareTo(TUNNEL_MODE.FULL_TUNNEL.ToString()) == 0;

                if (isFullTunnelMode)
                {
                    this.ApplicationHeader = resourceManager.GetString("ApplicationHeaderFullDeviceTunnel");
                    this.AddDestinationList(trafficRuleList);
                }
                else
                {
                    this.AddApplicationList(trafficRuleList);
                    this.ApplicationHeader = resourceManager.GetString("ApplicationHeaderPerAppTunnel");
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, "TranslateTrafficRules");
            }
        }

        /// <summary>
        /// "system", trimmed and compared in lower case, always counts as installed. Public-app
        /// types are checked through the IPC client's GetIsAppInstalledfromPFN. Everything else is
        /// checked with VPNCommon.Util.IsApplicationExist on the trimmed text.
        /// </summary>
        private bool IsAppInstalled(VPNCommon.Application application)
        {
            if (application.Text.Trim().ToLower().Equals("system"))
            {
                return true;
            }

            if (Utilities.IsPublicApp(application.Type.ToUpper()))
            {
                return this.TunnelIpcClient.GetIsAppInstalledfromPFN(application.Text.Trim());
            }

            if (!VPNCommon.Util.IsApplicationExist(application.Text.Trim()))
            {
                return false;
            }
            Logger.DebugLog("App {0} exist", application.Text.Trim());
            return true;
        }

        /// <summary>
        /// Opens the diagnostics dialog modally, owned by the main window.
        /// </summary>
        private void AboutDiagnosticWindow(object parameter)
        {
            var enrollmentDetails = new EnrollmentDetails(System.Windows.Application.Current.MainWindow, this.TunnelModel);
            enrollmentDetails.ShowDialog();
        }

        /// <summary>
        /// Reconciles the bound list with the freshly built dictionary by exact path. New entries
        /// are added as the dictionary's own objects, and existing ones get their name and domain
        /// lists copied in place. Example: items {A, B} and list [B, C] become [B, C, A], then [B,
        /// A], then sorted [A, B].
        /// </summary>
        private void UpdateApplicationDetails()
        {
            foreach (var application in this.ApplicationAccessItems)
            {
                if (!(this.ApplicationAccessList.Where(a => string.Equals(a.ApplicationPath, application.Key, StringComparison.Ordinal)).Any()))
                {
                    this.ApplicationAccessList.Add(application.Value);
                }
                else
                {
                    var tunnelApplication = this.ApplicationAccessList.Where(a => string.Equals(a.ApplicationPath, application.Key, StringComparison.Ordinal)).First();
                    tunnelApplication.FriendlyName = application.Value.FriendlyName;
                    tunnelApplication.ManagedDomains = application.Value.ManagedDomains;
                    tunnelApplication.BlockedDomains = application.Value.BlockedDomains;
                    tunnelApplication.ExcludedDomains = application.Value.ExcludedDomains;
                }
            }

            // Iterates over a snapshot, because removing from a collection while enumerating it
            // directly would throw.
            foreach (var application in this.ApplicationAccessList.ToList())
            {
                if (!(this.ApplicationAccessItems.Where(a => string.Equals(a.Key, application.ApplicationPath, StringComparison.Ordinal)).Any()))
                {
                    this.ApplicationAccessList.Remove(application);
                }
            }

            // The collection is replaced only when sorting by FriendlyName changes the order,
            // compared element by element with the type's Equals. An already sorted list keeps its
            // instance and raises no ApplicationAccessList notification.
            var sortedApplicationAccessList = new ObservableCollection<TunnelApplication>(
                this.ApplicationAccessList.OrderBy(app => app.FriendlyName));
            if (!this.ApplicationAccessList.SequenceEqual(sortedApplicationAccessList))
            {
                this.ApplicationAccessList = sortedApplicationAccessList;
            }

            ApplicationAccessItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// VPNCommon's Util.SplitFirstLevelConfig fills the list. Each piece is trimmed and empty
        /// ones dropped, so " a.com " becomes "a.com". The action, compared without regard to case,
        /// picks BLOCK, TUNNEL or "ByPass". Any other action adds nothing, and duplicates are kept.
        /// </summary>
        private void AddDomainsFromTrafficRule(List<string> managedDomains, List<string> blockedDomains, List<string> excludedDomains, string newDomains, string trafficAction)
        {
            var splitDomains = new List<string>();
            Util.SplitFirstLevelConfig(newDomains, splitDomains);
            var cleanDomains = splitDomains
                .Select(s => s.Trim())
                .Where(s => !string.IsNullOrEmpty(s));

            if (trafficAction.Equals(VPN_ACTION.BLOCK.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                blockedDomains.AddRange(cleanDomains);
            }
            else if (trafficAction.Equals(VPN_ACTION.TUNNEL.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                managedDomains.AddRange(cleanDomains);
            }
            else if (trafficAction.Equals("ByPass", StringComparison.OrdinalIgnoreCase))
            {
                excludedDomains.AddRange(cleanDomains);
            }
        }

        /// <summary>
        /// One entry per raw application path. Its first rule fixes the friendly name, and later
        /// rules only add domains. Example: app X with TUNNEL "a.com" in one rule and BLOCK "b.com"
        /// in another gives one entry with managed [a.com] and blocked [b.com].
        /// </summary>
        private void AddApplicationList(List<TrafficRule> trafficRules)
        {
            foreach (var rule in trafficRules)
            {
                foreach (var application in rule.Applications.ApplicationList)
                {
                    var applicationPath = application.Text;
                    var friendlyName = this.GetFriendlyName(application);
                    // Apps that are not found get the AppNotFound suffix on their displayed name,
                    // except for the two special names compared here.
                    if ((!this.IsAppInstalled(application)) &&
                        (!string.Equals(friendlyName, "System", StringComparison.OrdinalIgnoreCase)) &&
                        (!string.Equals(friendlyName, "Full Tunel", StringComparison.OrdinalIgnoreCase)))
                    {
                        friendlyName = friendlyName + this.resourceManager.GetString("AppNotFound");                    
                    }

                    var trafficAction = rule.TrafficAction;
                    var newDomains = rule.Destination;

                    // The key is the untrimmed Text, while the installation check trims it, so
                    // paths differing only by surrounding spaces get separate entries.
                    if (!ApplicationAccessItems.TryGetValue(applicationPath, out var storedApplication))
                    {
                        var newApplication = new TunnelApplication()
                        {
                            ApplicationPath = applicationPath,
                            FriendlyName = friendlyName,
                            ManagedDomains = new List<string>(),
                            BlockedDomains = new List<string>(),
                            ExcludedDomains = new List<string>()
                        };
                        this.ApplicationAccessItems.Add(applicationPath, newApplication);
                        AddDomainsFromTrafficRule(
                            newApplication.ManagedDomains,
                            newApplication.BlockedDomains,
                            newApplication.ExcludedDomains,
                            newDomains,
                            trafficAction);
                    }
                    else
                    {
                        AddDomainsFromTrafficRule(
                            storedApplication.ManagedDomains,
                            storedApplication.BlockedDomains,
                            storedApplication.ExcludedDomains,
                            newDomains,
                            trafficAction);
                    }                   
                }
            }
        }
        
        /// <summary>
        /// Every rule's destinations are merged into one "*" entry named by the
        /// ConfiguredDestinations resource. The entry is added on the first rule, so with zero
        /// rules the dictionary stays empty.
        /// </summary>
        private void AddDestinationList(List<TrafficRule> trafficRules)
        {
            var destinationsEntry = new TunnelApplication()
            {
                ApplicationPath = "*",
                FriendlyName = resourceManager.GetString("ConfiguredDestinations"),
                ManagedDomains = new List<string>(),
                BlockedDomains = new List<string>(),
                ExcludedDomains = new List<string>()
            };

            foreach (var rule in trafficRules)
            {
                var trafficAction = rule.TrafficAction;
                var newDomains = rule.Destination;

                if (!this.ApplicationAccessItems.TryGetValue(destinationsEntry.ApplicationPath, out var existingEntry))
                {
                    this.ApplicationAccessItems.Add(destinationsEntry.ApplicationPath, destinationsEntry);
                    this.AddDomainsFromTrafficRule(
                        destinationsEntry.ManagedDomains,
                        destinationsEntry.BlockedDomains,
                        destinationsEntry.ExcludedDomains,
                        newDomains,
                        trafficAction);
                }
                else
                {
                    this.AddDomainsFromTrafficRule(
                        existingEntry.ManagedDomains,
                        existingEntry.BlockedDomains,
                        existingEntry.ExcludedDomains,
                        newDomains,
                        trafficAction);
                }                
            }
        }

        /// <summary>
        /// Delegates to the detector created in the constructor.
        /// </summary>
        private async Task<bool> CheckForCaptivePortalAsync()
        {
            return await this.captivePortalDetector.IsCaptivePortalAsync();
        }

        /// <summary>
        /// Returns true at the first interface that is up, is not loopback or tunnel type, has no
        /// "tunnel" in its description or "tap" in its name, is not of the further numeric type
        /// listed, and has a non-loopback unicast address. This only checks interfaces, not
        /// reachability. Failures to enumerate are logged and give false.
        /// </summary>
        private bool IsNetworkConnected()
        {
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up ||
                        nic.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                        nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel ||
                        nic.Description.IndexOf("tunnel", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        nic.Name.IndexOf("tap", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        nic.NetworkInterfaceType == (NetworkInterfaceType)53)
                    {
                        continue;
                    }

                    var props = nic.GetIPProperties();
                    foreach (var addr in props.UnicastAddresses)
                    {
                        var ipAddr = addr.Address;
                        if (ipAddr == null || IPAddress.IsLoopback(ipAddr))
                        {
                            continue;
                        }
                        else
                        {
                            var dnsCsv = string.Join(",", props.DnsAddresses
                                .Where(d => d != null && !IPAddress.IsLoopback(d))
                                .Select(d => d.ToString()));

                            // Gateway addresses for this selected interface
                            var gatewayCsv = string.Join(",", props.GatewayAddresses
                                .Where(g => g != null && g.Address != null && !IPAddress.IsLoopback(g.Address))
                                .Select(g => g.Address.ToString()));

                            // DNS suffix (may be empty on the network)
                            var dnsSuffix = props.DnsSuffix ?? string.Empty;

                            Logger.DebugLog("Network interface selected. Name:{0}, Description:{1}, Type:{2}, Status:{3}, Speed:{4}, IP:{5}, DNS:{6}, Gateway:{7}, DnsSuffix:{8}",
                                nic.Name,
                                nic.Description,
                                nic.NetworkInterfaceType,
                                nic.OperationalStatus,
                                nic.Speed,
                                ipAddr,
                                string.IsNullOrWhiteSpace(dnsCsv) ? "<none>" : dnsCsv,
                                string.IsNullOrWhiteSpace(gatewayCsv) ? "<none>" : gatewayCsv,
                                string.IsNullOrWhiteSpace(dnsSuffix) ? "<none>" : dnsSuffix);

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Error checking network interfaces: " + ex.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Any earlier timer is disposed first. The new one fires once after 5 s, because AutoReset
        /// is false, and its handler restarts it in finally. Checks therefore never overlap, and
        /// each one starts about 5 s after the previous one ends.
        /// </summary>
        private void StartCaptivePortalTimer()
        {
            try
            {
                if (this.captivePortalTimer != null)
                {
                    this.captivePortalTimer.Stop();
                    this.captivePortalTimer.Dispose();
                }

                this.captivePortalTimer = new System.Timers.Timer(5000);

                this.captivePortalTimer.Elapsed += async (object sender, ElapsedEventArgs e) =>
                {
                    this.captivePortalTimer.Stop();

                    try
                    {
                        // Each skip condition first clears leftovers through
                        // PostCaptivePortalAuthenticationHandling, so a portal window and its
                        // exclusions do not outlive detection being turned off, a connected
                        // tunnel, a trusted network or a disabled tunnel.
                        if (!this.TunnelIpcClient.IsCaptivePortalDetectionEnabled())
                        {
                            Logger.DebugLog("Captive portal detection is disabled.");
                            PostCaptivePortalAuthenticationHandling();
                            return;
                        }

                        if (this.TunnelIpcClient.GetConnectionState() == VPN_STATE.VPN_CONNECTED)
                        {
                            Logger.DebugLog("Tunnel is connected; skipping captive portal check.");
                            PostCaptivePortalAuthenticationHandling();
                            return;
                        }

                        var disconnectReason = this.TunnelIpcClient.GetDisconnectReason();
                        if (disconnectReason == VPN_DISCONNECTED_REASON.VPN_CONNECTED_TO_TRUSTED_NETWORK)
                        {
                            Logger.DebugLog("Connected to trusted network; skipping captive portal check.");
                            PostCaptivePortalAuthenticationHandling();
                            return;
                        }

                        if (disconnectReason == VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISABLED)
                        {
                            Logger.DebugLog("Tunnel is disabled; skipping captive portal check.");
                            PostCaptivePortalAuthenticationHandling();
                            return;
                        }

                        var isNetworkConnected = this.IsNetworkConnected();
                        // The portal probe runs even when no usable interface was found. The
                        // window opens only when both checks are true.
                        var isCaptivePortalDetected = await this.CheckForCaptivePortalAsync();
                        var isCaptivePortalDetectedAndInternetConnected = isCaptivePortalDetected && isNetworkConnected;
                        Logger.DebugLog("isNetworkConnected: {0}", isNetworkConnected);

                        if (isCaptivePortalDetectedAndInternetConnected)
                        {
                            // Awaits the web view's redirect-chain lookup for a fixed test address
                            // before launching its window.
                            await this.captivePortalWebView.GetRedirectChainAsync("http://www.msftconnecttest.com/connecttest.txt");
                            this.captivePortalWebView.LaunchCaptivePortalWindow(isCaptivePortalDetectedAndInternetConnected);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorLog("Error in captive portal timer: {0}", ex);
                    }
                    finally
                    {
                        // Rescheduling stops once the window is closing. Otherwise the next check
                        // starts 5 s after this one finishes, including after an error.
                        if (!this.Exited)
                        {
                            this.captivePortalTimer.Start();
                        }
                    }
                };

                this.captivePortalTimer.AutoReset = false;
                this.captivePortalTimer.Start();
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Error starting captive portal timer: {0}", ex);
            }
        }

        /// <summary>
        /// Runs on every skipped tick, so it repeats every 5 s while skipping. Collected redirect
        /// URLs are removed from the service's exclusion FQDN list before the portal window is
        /// closed. Exceptions are logged.
        /// </summary>
        private void PostCaptivePortalAuthenticationHandling()
        {
            try
            {
                Logger.DebugLog("PostCaptivePortalAuthenticationHandling invoked.");

                if (this.captivePortalWebView != null && this.captivePortalWebView.AnyRedirectUrlsCollected() == true)
                {
                    this.TunnelIpcClient.RemoveCaptivePortalRedirectUrlInExcludeFQDNList();
                }

                this.captivePortalWebView?.CloseCaptivePortalWindow();
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Error in PostCaptivePortalAuthenticationHandling: {0}", ex);
            }
        }

        /// <summary>
        /// The configuration's IsStcMode picks the standalone About dialog or the regular one. Both
        /// are modal and get the same model, client and mode.
        /// </summary>
        private void AboutTunnelWindow(object parameter)
        {
            var config = VPNCommon.Configuration.GetInstance();
            if (config.IsStcMode())
            {
                var aboutTunnel = new TunnelUI.View.Standalone.AboutTunnelStandalone(System.Windows.Application.Current.MainWindow, this.TunnelModel, this.TunnelIpcClient, this.isTunVpnMode);
                aboutTunnel.ShowDialog();
            }
            else
            {
                var aboutTunnel = new TunnelUI.View.AboutTunnel(System.Windows.Application.Current.MainWindow, this.TunnelModel, this.TunnelIpcClient, this.isTunVpnMode);
                aboutTunnel.ShowDialog();
            }
        }
    }
}
