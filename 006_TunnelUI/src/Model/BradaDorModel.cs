/*
 * Keeps the UI's copy of the tunnel service's state and refreshes it over an IPC controller. Most
 * methods wrap one or a few controller calls in a try block and log any exception through a logger
 * shared by all instances. After a failure they fall back to a starting default or leave the
 * property's previous value in place. The constructor fills the kernel tracing, toggle, access
 * pane, tunnel state and trace session properties, and the other properties stay at their defaults
 * until their getter runs. When IPC fails, configuration status and traffic rules are read from
 * the registry through VPNUtils, and two sync methods update the sync properties and raise
 * SyncStateChanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IPCInterface;
using VPNCommon;

namespace TunnelUI.Model
{
    /// <summary>
    /// Implements the Tunnel Model
    /// </summary>
    public class BradaDorModel
    {
        /// <summary>
        /// Updated by GetEnrollmentStatus; a failed IPC call leaves the earlier value, which is
        /// false until the first successful read.
        /// </summary>
        public bool EnrollmentStatus { get; set; }
        public EnrolledDeviceDetails DeviceDetails { get; set; }
        public VPN_STATE TunnelConnectionStatus { get; set; }
        /// <summary>
        /// Written only when GetConnectionStatus reads VPN_DISCONNECTED or fails, so while
        /// connected it still holds the reason from the last disconnect.
        /// </summary>
        public VPN_DISCONNECTED_REASON TunnelDisconnectReason { get; set; }
        /// <summary>
        /// Updated by GetLogLevel, which keeps the earlier value when the IPC call throws.
        /// </summary>
        public LOG_LEVEL TunnelLogLvl { get; set; }
        /// <summary>
        /// Set from the service's trace session state by GetKernelTraceStatus, which the
        /// constructor calls once.
        /// </summary>
        public KERNEL_TRACE_STATE KernelTracerStarted { get; set; }
        /// <summary>
        /// Set by GetKernelTracingConfig; the constructor reads it first, and a failed read leaves
        /// it false.
        /// </summary>
        public bool KernelTracerEnableMenu { get; set; }
        public TUNNEL_STATE TunnelState { get; set; }
        public bool TunnelToggleMenu { get; set; }
        public bool HideAccessPane { get; set; }
        /// <summary>
        /// Holds the PROFILE_CONF_STATUS values that GetConfigurationStatus combines with bitwise
        /// OR, taken from the service or, after a failure, from the registry.
        /// </summary>
        public PROFILE_CONF_STATUS TunnelConfigurationStatus { get; set; }
        /// <summary>
        /// Gets the tunnel view.
        /// </summary>
        public TunnelUI.ViewModel.BradaDorViewModel TunnelView { get; }

        /// <summary>
        /// Set by GetTrafficRules; null when neither the service nor the registry fallback supplies
        /// rules.
        /// </summary>
        public TrafficRules TunnelTrafficRules { get; set; }

        /// <summary>
        /// Raised synchronously by SetSyncInProgress and SetSyncCompleted after all three sync
        /// properties below are updated, so handlers read a consistent set.
        /// </summary>
        public event EventHandler SyncStateChanged;

        public bool IsSyncInProgress { get; private set; }

        public bool LastSyncSucceeded { get; private set; }

        public string LastSyncStatusMessage { get; private set; }

        /// <summary>
        /// Static, yet reassigned by every constructor, so all instances share whichever logger the
        /// latest construction fetched.
        /// </summary>
        private static Log4Net Logger { get; set; }
        /// <summary>
        /// All IPC calls in this class go through this controller, fixed at construction.
        /// </summary>
        private IIPCController TunnelIpcClient { get; }
        /// <summary>
        /// Initializes a new instance of the <see cref="BradaDorModel"/> class.
        /// </summary>
        /// <param name="tunnelIpcClient">The tunnel client.</param>
        /// <param name="view">The view.</param>
        public BradaDorModel(IIPCController tunnelIpcClient, TunnelUI.ViewModel.BradaDorViewModel view)
        {
            // Logger and the controller are set before the reads below because each of those reads
            // calls the controller and logs, on success or failure.
            Logger = Log4Net.GetLogger();
            TunnelIpcClient = tunnelIpcClient;
            TunnelView = view;

            // Each read catches its own IPC failure, so the model is still built when the service
            // is down, with those properties at false or their enum defaults.
            GetKernelTracingConfig();
            GetToggleTunnelConfig();
            GetHideAccessPaneConfig();
            GetTunnelState();
            GetKernelTraceStatus();
        }


        /// <summary>
        /// Get Tunnel Connection status with Server and update in the model
        /// </summary>
        public void GetConnectionStatus()
        {
            // Starts as VPN_DISCONNECTED so that a failed IPC call leaves the model disconnected
            // instead of keeping a stale state.
            var status = VPN_STATE.VPN_DISCONNECTED;
            try
            {
                // Asks for the disconnect reason only when the state is VPN_DISCONNECTED; for
                // other states TunnelDisconnectReason is left as it was.
                status = TunnelIpcClient.GetConnectionState();
                if (status == VPN_STATE.VPN_DISCONNECTED)
                {
                    TunnelDisconnectReason = TunnelIpcClient.GetDisconnectReason();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetConnectionStatus, please check the Tunnel service is running");
                // Any thrown call, whether the state read or the reason read, is reported as the
                // service not running.
                TunnelDisconnectReason = VPN_DISCONNECTED_REASON.VPN_TUNNEL_SYSTEM_SERVICE_NOT_RUNNING;
            }

            Logger.DebugLog("Tunnel Connection State: {0}", status);

            TunnelConnectionStatus = status;
        }

        public bool GetDesktopNotificationFlag()
        {
            // Returns false when the IPC call throws; the flag is not stored in the model.
            bool desktopNotificationFlag = false;

            try
            {
                desktopNotificationFlag = TunnelIpcClient.GetDesktopNotificationFlag();

                Logger.TraceLog($"DesktopNotificationFlag: {desktopNotificationFlag}");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetDesktopNotificationFlag, please check the Tunnel service is running");
            }

            return desktopNotificationFlag;
        }
        /// <summary>
        /// Get Tunnel Log Level from the configuration and update in the model
        /// </summary>
        /// 
        public void GetLogLevel()
        {
            try
            {
                TunnelLogLvl = TunnelIpcClient.GetLogLevel();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetLogLevel, please check the Tunnel service is running");
            }

            // Logs the stored level even after a failure, so the log then shows the previous value
            // rather than one read from the service.
            Logger.DebugLog("Tunnel Log Level: {0}", TunnelLogLvl);
        }

        public EnrolledDeviceDetails GetEnrolledDeviceDetails()
        {
            // Unlike the other getters, a failed call clears DeviceDetails to null instead of
            // keeping the earlier details.
            EnrolledDeviceDetails enrolledDeviceDetails = null;

            try
            {
                enrolledDeviceDetails = TunnelIpcClient.GetEnrolledDeviceDetails();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetEnrolledDeviceDetails");
            }

            DeviceDetails = enrolledDeviceDetails;
            return DeviceDetails;
        }

        public DateTime GetLastSyncTime()
        {
            // DateTime.MinValue is what the method returns when the IPC call throws.
            DateTime lastSyncTime = DateTime.MinValue;

            try
            {
                lastSyncTime = TunnelIpcClient.GetLastSyncTime();
                Logger.DebugLog($"LastSyncTime: {lastSyncTime}");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetLastSyncTime");
            }

            return lastSyncTime;
        }

        /// <summary>
        /// Get KernelTrace Config Status
        /// </summary>
        public void GetKernelTracingConfig()
        {
            try
            {
                // On failure KernelTracerEnableMenu keeps its earlier value, which is false on the
                // constructor's first call.
                KernelTracerEnableMenu = TunnelIpcClient.GetKernelTracingConfig();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetKernelTracingConfig, please check the Tunnel service is running");
            }
            Logger.DebugLog("Kernel Tracing : {0}", KernelTracerEnableMenu);
        }
        /// <summary>
        /// Getting Tunnel Toggle sonfig
        /// </summary>
        /// 
        public void GetToggleTunnelConfig()
        {
            try
            {
                // Same fallback as the kernel tracing read: the earlier TunnelToggleMenu value
                // survives a failed call.
                TunnelToggleMenu = TunnelIpcClient.GetToggleTunnelConfig();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetToggleTunnelConfig, please check the Tunnel service is running");
            }
            Logger.DebugLog("TunnelToggleMenu Config : {0}", TunnelToggleMenu);
        }


        public void GetHideAccessPaneConfig()
        {
            try
            {
                // HideAccessPane keeps its earlier value when the call throws.
                HideAccessPane = TunnelIpcClient.GetHideAccessPaneConfig();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetHideAccessPaneConfig, please check the Tunnel service is running");
            }
            Logger.DebugLog("HideAccessPane Config : {0}", HideAccessPane);
        }

        /// <summary>
        /// Set Tunnel Log Level in the configuration
        /// </summary>
        /// <param name="nLevel">The n level.</param>
        public bool SetLogLevel(LOG_LEVEL nLevel)
        {
            try
            {
                Logger.DebugLog($"TunnelModel::SetLogLevel: {nLevel}");
                // The service's own result is returned; only an exception maps to the false at the
                // end.
                return TunnelIpcClient.SetTunnelLogLevel(nLevel);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC SetLogLevel, please check the Tunnel service is running");
            }

            return false;
        }

        /// <summary>
        /// Start the Tunnel Kernel Tracing as per the configuration
        /// </summary>
        public KERNEL_TRACE_STATE StartKernelTrace(bool bStartStop)
        {
            // A thrown call reports KERNEL_TRACE_ERROR, the starting value.
            KERNEL_TRACE_STATE       nRetValue = KERNEL_TRACE_STATE.KERNEL_TRACE_ERROR;

            try
            {
                Logger.DebugLog($"TunnelModel::StartKernelTrace: {bStartStop}");
                // The flag goes over IPC as an int, with true as 1 and false as 0; the returned
                // state is not stored in KernelTracerStarted.
                nRetValue = TunnelIpcClient.StartStopKernelTracing(bStartStop == true ? 1 : 0);

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC StartKernelTrace, please check the Tunnel service is running");
                nRetValue = KERNEL_TRACE_STATE.KERNEL_TRACE_ERROR;
            }

            return nRetValue;
        }

        /// <summary>
        /// Gets the Tunnel Enrollment Status.
        /// </summary>
        public bool GetEnrollmentStatus()
        {
            try
            {
                // On failure the method returns the earlier EnrollmentStatus rather than false.
                EnrollmentStatus = TunnelIpcClient.GetEnrollmentStatus();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetEnrollmentStatus, please check the Tunnel service is running");
            }
            Logger.DebugLog("GetEnrollmentStatus Config : {0}", EnrollmentStatus);
            return EnrollmentStatus;
        }

        public void SetSyncInProgress()
        {
            // Clears the previous result and message so listeners do not show an old outcome while
            // a sync runs.
            IsSyncInProgress = true;
            LastSyncSucceeded = false;
            LastSyncStatusMessage = null;
            SyncStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetSyncCompleted(bool succeeded, string statusMessage)
        {
            // Records the outcome; statusMessage is stored as given, including null.
            IsSyncInProgress = false;
            LastSyncSucceeded = succeeded;
            LastSyncStatusMessage = statusMessage;
            SyncStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invokes the callback on both success and failure, after logging, so the caller's
        /// follow-up runs whatever the IPC outcome; a null callback is skipped.
        /// </summary>
        public bool ProcessHmacTokenRequest(Action<bool, string> syncTunnelConfigCallback)
        {
            string hmacToken = String.Empty;
            bool result = false;
            try
            {
                //Get Hmac Token
                result = TunnelIpcClient.ProcessHmacTokenRequest(out hmacToken);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC ProcessHmacTokenRequest, please check the Tunnel service is running");
            }
            Logger.DebugLog("ProcessHmacTokenRequest : {0}", result);
            
            // Runs synchronously before the method returns; after an exception, result is false.
            syncTunnelConfigCallback?.Invoke(result, hmacToken);

            return result;
        }

        public bool GetExitStatus()
        {
            // Returns false when the IPC call throws.
            bool exitUI = false;

            try
            {
                exitUI = TunnelIpcClient.ExitUI();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetExitStatus, please check the Tunnel service is running");
            }
            Logger.DebugLog("GetExitStatus : {0}", exitUI);
            return exitUI;
        }
        /// <summary>
        /// Sets the Enrollment status.
        /// </summary>
        public bool SetEnrollmentStatus(bool status)
        {
            // The bool is sent as 1 or 0, and false is returned when the call throws.
            bool ret = false;
            try
            {
                //Setting UI's IsUserEnrolled regkey flag.
                ret = TunnelIpcClient.SetEnrollmentStatus(status == true ? 1 : 0);
                Logger.DebugLog($"TunnelModel::SetEnrollmentStatus: Status Passed: {status} Returned value: {ret}");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC SetEnrollmentStatus, please check the Tunnel service is running");
            }
            return ret;
        }

        /// <summary>
        /// Gets the download status function
        /// </summary>
        public async Task<bool> GetDownloadStatusAsync()
        {
            // Polls GetDownloadStatus about once a second. It returns true only when the mapped
            // state is VPN_CONFIG_SUCCESS_ALL, and false when the raw or mapped state is
            // VPN_CONFIG_FAILED. There is no attempt limit, and failed reads count as in progress,
            // so the loop keeps waiting while the service is unreachable. Example: mapped states
            // of in progress, in progress and then success-all give two 1000 ms delays and then
            // true.
            bool downloadStatus = false;
            bool exit = false;

            while (!exit)
            {
                TUNNEL_CONFIG_STATE configState = GetDownloadStatus();
                // The raw state is checked before mapping, so a raw VPN_CONFIG_FAILED ends the
                // loop whatever Util.GetConfigState would map it to.
                if (configState == TUNNEL_CONFIG_STATE.VPN_CONFIG_FAILED)
                {
                    Logger.DebugLog("GetDownloadStatusAsync: Failed to download configuration, exiting loop.");
                    exit = true;
                    break;
                }

                // Other mapped states fall to default, and the loop waits and polls again.
                switch (Util.GetConfigState(configState))
                {
                    case TUNNEL_CONFIG_STATE.VPN_CONFIG_SUCCESS_ALL:
                        downloadStatus = true;
                        exit = true;
                        break;

                    case TUNNEL_CONFIG_STATE.VPN_CONFIG_FAILED:
                        Logger.DebugLog("GetDownloadStatusAsync: Failed to download configuration, exiting loop.");
                        exit = true;
                        break;

                    default:
                        break;
                }

                if (!exit)
                {
                    // Awaited without ConfigureAwait(false), so after the delay the loop resumes
                    // on the captured synchronization context, if there is one.
                    await Task.Delay(1000);
                }
            }

            return downloadStatus;
        }

        /// <summary>
        /// Toggle Tunnel 
        /// </summary>
        /// <param name="toggleTunnel">to start or stop Tunnel</param>
        /// 
        public TUNNEL_STATE ToggleTunnel(bool toggleTunnel)
        {
            // Any thrown IPC call reports ERROR, the same as the starting value.
            TUNNEL_STATE    nRetValue = TUNNEL_STATE.ERROR;
            try
            {
                Logger.DebugLog($"TunnelModel::EnableDisableTunnel: {toggleTunnel}");
                // true is sent as 1 and false as 0; the result is returned but not stored in
                // TunnelState.
                nRetValue = TunnelIpcClient.ToggleTunnel(toggleTunnel == true ? 1 : 0);
                
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC ToggleTunnel, please check the Tunnel service is running");
                nRetValue = TUNNEL_STATE.ERROR;
            }

            return nRetValue;
        }

        public bool UnenrollDevice(bool status)
        {
            bool    nRetValue = false;

            try
            {
                Logger.DebugLog($"TunnelModel::UnenrollDevice: {status}");
                // The flag is sent as 1 or 0; an exception leaves the result false.
                nRetValue = TunnelIpcClient.UnenrollDevice(status == true ? 1 : 0);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC UnenrollDevice, please check the Tunnel service is running");
            }

            return nRetValue;
        }

        /// <summary>
        /// Checks for the Kernel Trace session state
        /// </summary>
        public void GetKernelTraceStatus()
        {
            try
            {
                // KernelTracerStarted keeps its earlier value if the call throws.
                Logger.TraceLog("TunnelModel::GetKernelTraceStatus ");
                KernelTracerStarted = TunnelIpcClient.GetKernelTraceSessionState();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "TunnelModel Failed IPC GetKernelTraceStatus, please check the Tunnel service is running");
            }
        }

        public string GetConnectionName()
        {
            try
            {
                // An exception yields an empty string instead of propagating.
                return TunnelIpcClient.GetConnectionName();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed to get connection name , please check the Tunnel service is running");

                return String.Empty;
            }
        }
        /// <summary>
        /// Gets the current configuration mode from the service.
        /// </summary>
        /// <returns></returns>
        public string GetConfigMode()
        {
            // The empty starting value is what is returned and logged when the call throws.
            string configMode = string.Empty;
            try
            {
                configMode = TunnelIpcClient.GetConfigMode();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetConfigMode, please check the Tunnel service is running");
            }
            Logger.DebugLog("GetConfigMode : {0}", configMode);
            return configMode;
        }

        /// <summary>
        /// Checks with the Service the Tunnel State
        /// </summary>
        public void GetTunnelState()
        {
            try
            {
                // TunnelState keeps its earlier value when the call throws, so after a failed
                // constructor call it stays at its enum default.
                TunnelState = TunnelIpcClient.GetTunnelState();
                Logger.TraceLog("TunnelModel::GetTunnelState {0}", TunnelState);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "TunnelModel Failed IPC GetTunnelState, please check the Tunnel service is running");
            }
        }

        public void GetConfigurationStatus()
        {
            // The starting values matter only until the IPC calls assign them;
            // userCertificateStatus is read only when the user profile is enabled.
            PROFILE_CONF_STATUS userConfigStatus = PROFILE_CONF_STATUS.SUCCESS;
            PROFILE_CONF_STATUS userCertificateStatus = PROFILE_CONF_STATUS.CLIENT_CERT_ABSENT;
            try
            {
                // The profile flag is read before the device configuration check, and the
                // certificate check runs only when the flag is true.
                bool isUserProfileEnabled = TunnelIpcClient.IsUserProfileEnabled();
                userConfigStatus = TunnelIpcClient.ValidateDeviceConfigurationStatus();
                if (isUserProfileEnabled)
                {
                    string deviceUdid = TunnelIpcClient.GetDeviceUdid();
                    // Certificates are checked locally through VPNUtils for the UDID the service
                    // reports, with validateInClientRoot set to false.
                    userCertificateStatus = VPNUtils.ConfigurationValidator.ValidateTunnelClientCertificates(deviceUdid, validateInClientRoot: false);
                    // Combines the two results with bitwise OR, so one value carries both the
                    // device configuration flags and the certificate flags.
                    userConfigStatus |= userCertificateStatus;
                }
            }
            catch (Exception ex)
            {
                // A result assigned before the throw is discarded, not merged with the registry
                // value.
                Logger.LogException(ex, "Failed IPC GetConfigurationStatus, please check the Tunnel service is running");
                // On any IPC failure the status comes from the registry, the device id included.
                userConfigStatus = GetConfigurationStatusFromRegistry();
            }
            Logger.DebugLog($"Tunnel Configuration Status: {userConfigStatus}");
            TunnelConfigurationStatus = userConfigStatus;
        }

        public void GetTrafficRules()
        {
            TrafficRules trafficRules = null;
            try
            {
                // The registry is read only when this call throws; a null answer from the service
                // is kept as it is.
                trafficRules = TunnelIpcClient.GetDeviceTrafficRules();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetTrafficRules");
                trafficRules = GetTrafficRulesFromRegistry();
            }

            TunnelTrafficRules = trafficRules;
        }
        /// <summary>
        /// Get Tunnel Download Status
        /// </summary>
        public TUNNEL_CONFIG_STATE GetDownloadStatus()
        {
            // A failed read reports VPN_CONFIG_IN_PROGRESS, so the polling loop keeps waiting
            // instead of ending.
            TUNNEL_CONFIG_STATE retVal = TUNNEL_CONFIG_STATE.VPN_CONFIG_IN_PROGRESS;
            try
            {
                retVal = TunnelIpcClient.GetConfigState();
                Logger.DebugLog("GetDownloadStatus: {0}", retVal);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "GetDownloadStatus");
            }

            return retVal;
        }


        /// <summary>
        /// Getting the status of the tunnel configuration from registry.
        /// <remarks>If a user is logged in, we will read from the registry in the user's context, otherwise we will use the service context.</remarks>
        /// </summary>
        /// <returns></returns>
        private PROFILE_CONF_STATUS GetConfigurationStatusFromRegistry()
        {
            // Unlike the IPC path, the certificate status is always included, whether or not the
            // user profile is enabled. If any step throws, the values not yet assigned keep their
            // starting ones; for example, a throw from Util.GetDeviceUdid returns SUCCESS |
            // CLIENT_CERT_ABSENT.
            Logger.InfoLog("Attempting to read Tunnel configuration from the Registry.");
            PROFILE_CONF_STATUS configurationStatus = PROFILE_CONF_STATUS.SUCCESS;
            PROFILE_CONF_STATUS certificateStatus = PROFILE_CONF_STATUS.CLIENT_CERT_ABSENT;
            try
            {
                string deviceUdid = Util.GetDeviceUdid();
                // The logged-in check is passed straight to the validator, and the UDID comes from
                // Util here instead of from the service.
                configurationStatus = VPNUtils.ConfigurationValidator.ValidateDeviceConfigurationStatus(Util.IsInteractiveUserLoggedIn());
                certificateStatus = VPNUtils.ConfigurationValidator.ValidateTunnelClientCertificates(deviceUdid, validateInClientRoot: false);
                Logger.DebugLog($"Successfully read Tunnel configuration from Registry.");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed to read the Registry GetConfigurationStatusFromRegistry");
            }

            return configurationStatus | certificateStatus;
        }

        /// <summary>
        /// Getting the status of the tunnel traffic rules from registry.
        /// <remarks>If a user is logged in, we will read from the registry in the user's context, otherwise we will use the service context.</remarks>
        /// </summary>
        /// <returns></returns>
        private TrafficRules GetTrafficRulesFromRegistry()
        {
            Logger.InfoLog("Attempting to read Tunnel Traffic Rules from the Registry.");
            TrafficRules trafficRules = null;
            try
            {
                // The flag passed is true only when an interactive user is logged in and the user
                // profile is enabled; the rules come back through the out parameter, which starts
                // from null.
                VPNUtils.ConfigurationValidator.ValidateDeviceTrafficRulesEx(out trafficRules, Util.IsInteractiveUserLoggedIn() && Util.IsUserProfileEnable());
                Logger.DebugLog($"Successfully read Tunnel Traffic Rules from Registry.");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed to read the Registry GetTrafficRulesFromRegistry");
            }

            return trafficRules;
        }
    }
}
