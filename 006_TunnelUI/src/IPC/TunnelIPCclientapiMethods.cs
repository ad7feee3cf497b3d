using System;
using VPNCommon;

namespace TunnelUI.IPC
{
    /// <summary>
    /// This Partial Class contains the details of Tunnel UI which calls the respective Tunnel IPC APIs.
    /// </summary>
    public partial class TunnelIpcClient
    {
        #region Tunnel UI IPC API calls to Tunnel IPC Server

        /// <summary>
        /// This Method exports the registries to the given folder
        /// </summary>
        public bool ExportRegistries(string folder)
        {
            return ExecuteTunnelIpcSetStringApi<bool>("ExportRegistries", folder);
        }

        /// <summary>
        /// This Method exports the Network information
        /// </summary>
        public bool ExportNetworkInformation(string folder)
        {
            return ExecuteTunnelIpcSetStringApi<bool>("ExportNetworkInformation", folder);
        }

        /// <summary>
        /// This Method zips the source folder into the target zip file
        /// </summary>
        public bool ZipFiles(string sourceFolder, string targetZipFile)
        {
            // The two paths go as two separate arguments, source first and then target, to match
            // the order of ZipIt.
            string[] str = { sourceFolder, targetZipFile };
            string method = "ZipIt";

            return ExecuteTunnelIpcSetParamStringApi<bool>(method, str);
        }

        /// <summary>
        /// This method checks whether Rapid DTR is enabled
        /// </summary>
        public bool IsRapidDtrEnabled()
        {
            // The string must match the IIPCController method name, which differs from this
            // wrapper's name.
            return ExecuteTunnelIpcApi<bool>("RapidDtrEnabled");
        }
        
        /// <summary>
        /// This method reports a SAML UI error
        /// </summary>
        public bool OnSamlUiError()
        {
            return ExecuteTunnelIpcApi<bool>("OnSamlUIError");
        }

        /// <summary>
        /// This method gives the sam Redirect Url Flag
        /// </summary>
        public bool GetSamlRedirectUrlFlag()
        {
            // The interface name uses different casing than this wrapper, and reflection name
            // lookup is case-sensitive.
            return ExecuteTunnelIpcApi<bool>("GetSAMLRedirectURLFlag");
        }

        /// <summary>
        /// This Method retrieves the Sam Redirect URL from the Server
        /// </summary>
        public string GetSamlRedirectUrl()
        {
            return ExecuteTunnelIpcApi<string>("GetSAMLRedirectURL");
        }

        /// <summary>
        /// This method resets the Sam Redirect URL and its flag.
        /// </summary>
        public bool ResetSamlRedirectUrlAndFlag()
        {
            return ExecuteTunnelIpcApi<bool>("ResetSAMLRedirectURLandURLFlag");
        }

        /// <summary>
        /// This Method sends the encrypted MFA data to the Server
        /// </summary>
        public bool SendMfaDataToServer(string data)
        {
            // The MFA data is encrypted before it is sent, so this instance must have been built
            // with the key constructor.
            return EncryptAndExecuteTunnelIpcSetStringApi<bool>("SendMFADatatoServer", data);
        }
        /// <summary>
        /// This Method retrieves the tunnel server address
        /// </summary>
        public string GetTunnelServerUrl()
        {
            return ExecuteTunnelIpcApi<string>("GetTunnelServerUrl");
        }

        /// <summary>
        /// This Method retrieves connection status
        /// </summary>
        public VPN_STATE GetConnectionState()
        {
            return ExecuteTunnelIpcApi<VPN_STATE>("GetConnectionState");
        }

        /// <summary>
        /// This Method retrieves Disconnect Reason
        /// </summary>
        public VPN_DISCONNECTED_REASON GetDisconnectReason()
        {
            return ExecuteTunnelIpcApi<VPN_DISCONNECTED_REASON>("GetDisconnectReason");
        }

        /// <summary>
        /// This Method retrieves Desktop Notification Flag state
        /// </summary>
        public bool GetDesktopNotificationFlag()
        {
            return ExecuteTunnelIpcApi<bool>("GetDesktopNotificationFlag");
        }

        /// <summary>
        /// This Method retrieves Log Level 
        /// </summary>
        public LOG_LEVEL GetLogLevel()
        {
            return ExecuteTunnelIpcApi<LOG_LEVEL>("GetLogLevel");
        }

        /// <summary>
        /// This API gets the enrolled Device Details
        /// </summary>
        public EnrolledDeviceDetails GetEnrolledDeviceDetails()
        {
            return ExecuteTunnelIpcApi<EnrolledDeviceDetails>("GetEnrolledDeviceDetails");
        }

        /// <summary>
        /// This API gets the LastSyncTime
        /// </summary>
        public DateTime GetLastSyncTime()
        {
            return ExecuteTunnelIpcApi<DateTime>("GetLastSyncTime");
        }


        /// <summary>
        /// This Method retrieves Kernel Tracing Config
        /// </summary>
        public bool GetKernelTracingConfig()
        {
            return ExecuteTunnelIpcApi<bool>("GetKernelTracingConfig");
        }

        /// <summary>
        /// This Method retrieves Toggle Tunnel Config
        /// </summary>
        public bool GetToggleTunnelConfig()
        {
            return ExecuteTunnelIpcApi<bool>("GetToggleTunnelConfig");
        }

        /// <summary>
        /// This Method retrieves Hide Access Pane Config
        /// </summary>
        public bool GetHideAccessPaneConfig()
        {
            return ExecuteTunnelIpcApi<bool>("GetHideAccessPaneConfig");
        }

        /// <summary>
        /// This Method sets Log Level
        /// </summary>
        public bool SetLogLevel(LOG_LEVEL level)
        {
            // The level is sent as its underlying int value, so the enum values on both sides have
            // to agree.
            return ExecuteTunnelIpcSetApi<bool>("SetTunnelLogLevel", (int)level);
        }

        /// <summary>
        /// This Method sets kernel trace to start or stop
        /// </summary>
        public KERNEL_TRACE_STATE StartKernelTrace(bool startStop)
        {
            // True is sent as 1 and false as 0; the service returns the resulting trace state
            // rather than a success flag.
            return ExecuteTunnelIpcSetApi<KERNEL_TRACE_STATE>("StartStopKernelTracing", startStop ? 1 : 0);
        }

        /// <summary>
        /// This Method retrieves Enrollment Status
        /// </summary>
        public bool GetEnrollmentStatus()
        {
            return ExecuteTunnelIpcApi<bool>("GetEnrollmentStatus");
        }

        /// <summary>
        /// This Method triggers the HMAC token process
        /// </summary>
        public bool ProcessHmacTokenRequest(out string statusMessage)
        {
            // Any status text from the service is returned through statusMessage, and is an empty
            // string when none is given.
            return ExecuteTunnelIpcApi<bool>("ProcessHmacTokenRequest", out statusMessage);
        }
        

        /// <summary>
        /// This Method retrieves the Exit Status
        /// </summary>
        public bool GetExitStatus()
        {
            // This calls ExitUI on the service, so it may do more than just read a status.
            return ExecuteTunnelIpcApi<bool>("ExitUI");
        }



        /// <summary>
        /// This Method sets Enrollment Status
        /// </summary>
        public bool SetEnrollmentStatus(bool status)
        {
            // The bool is sent as 1 or 0 because the shared setter helper takes only an int.
            return ExecuteTunnelIpcSetApi<bool>("SetEnrollmentStatus", status ? 1 : 0);
        }

        /// <summary>
        /// This Method Toggles Tunnel
        /// </summary>
        public TUNNEL_STATE ToggleTunnel(bool toggleTunnel)
        {
            // Returns the tunnel state as reported after the toggle request, not the value that
            // was asked for.
            return ExecuteTunnelIpcSetApi<TUNNEL_STATE>("ToggleTunnel", toggleTunnel ? 1 : 0);
        }


        /// <summary>
        /// This Method Unenrolls the Device
        /// </summary>
        public bool UnenrollDevice(bool status)
        {
            // The flag is sent as 1 or 0 in the same way as the other bool setters.
            return ExecuteTunnelIpcSetApi<bool>("UnenrollDevice", status ? 1 : 0);
        }

        /// <summary>
        /// This Method retrieves Kernel Trace State
        /// </summary>
        public KERNEL_TRACE_STATE GetKernelTraceStatus()
        {
            return ExecuteTunnelIpcApi<KERNEL_TRACE_STATE>("GetKernelTraceSessionState");
        }

        /// <summary>
        /// This Method retrieves Configuration Mode
        /// </summary>
        public string GetConfigMode()
        {
            return ExecuteTunnelIpcApi<string>("GetConfigMode");
        }

        /// <summary>
        /// This Method retrieves ManagementServerUrl
        /// </summary>
        public string GetManagementServerUrl()
        {
            return ExecuteTunnelIpcApi<string>("GetManagementServerUrl");
        }

        /// <summary>
        /// This Method retrieves the Tunnel State
        /// </summary>
        public TUNNEL_STATE GetTunnelState()
        {
            return ExecuteTunnelIpcApi<TUNNEL_STATE>("GetTunnelState");
        }


        /// <summary>
        /// This Method checks if User Profile is Enabled
        /// </summary>
        public bool IsUserProfileEnabled()
        {
            return ExecuteTunnelIpcApi<bool>("IsUserProfileEnabled");
        }


        /// <summary>
        /// This Method Validates Device Configuration Status
        /// </summary>
        public PROFILE_CONF_STATUS ValidateDeviceConfigurationStatus()
        {
            return ExecuteTunnelIpcApi<PROFILE_CONF_STATUS>("ValidateDeviceConfigurationStatus");
        }

        /// <summary>
        /// This Method retrieves Device UDID
        /// </summary>
        public string GetDeviceUdid()
        {
            return ExecuteTunnelIpcApi<string>("GetDeviceUdid");
        }


        /// <summary>
        /// This Method retrieves Device Traffic Rules
        /// </summary>
        public TrafficRules GetDeviceTrafficRules()
        {
            return ExecuteTunnelIpcApi<TrafficRules>("GetDeviceTrafficRules");
        }

        /// <summary>
        /// Gets the recent activity.
        /// </summary>
        public RecentActivity GetRecentActivity()
        {
            return ExecuteTunnelIpcApi<RecentActivity>("GetRecentActivity");
        }

        /// <summary>
        /// This Method retrieves connection name
        /// </summary>
        public string GetConnectionName()
        {
            return ExecuteTunnelIpcApi<string>("GetConnectionName");
        }

        /// <summary>
        /// This Method gets configuration state
        /// </summary>
        public TUNNEL_CONFIG_STATE GetConfigState()
        {
            return ExecuteTunnelIpcApi<TUNNEL_CONFIG_STATE>("GetConfigState");
        }

        /// <summary>
        /// This Method retrieves the Profile Friendly Names
        /// </summary>
        public System.Tuple<System.Collections.Generic.List<string>, string> GetProfileFriendlyNames()
        {
            // With no arguments, this resolves to the params overload and sends an empty argument
            // array.
            return ExecuteTunnelIpcSetParamStringApi<System.Tuple<System.Collections.Generic.List<string>, string>>("GetProfileFriendlyNames");
        }

        /// <summary>
        /// This Method sets Active Profile
        /// </summary>
        public bool SetActiveProfile(string profileFriendlyName)
        {
            // A single string binds to the params overload, so it is sent as one positional
            // argument.
            return ExecuteTunnelIpcSetParamStringApi<bool>("SetActiveProfile", profileFriendlyName);
        }

        /// <summary>
        /// This Method gets the application status using pfn
        /// </summary>
        public bool IsAppInstalledFromPfn(string pfn)
        {
            // The remote method name uses different casing than this wrapper, so both must stay as
            // written.
            return ExecuteTunnelIpcSetStringApi<bool>("GetIsAppInstalledfromPFN", pfn);
        }

        /// <summary>
        /// This Method saves the enrollment settings
        /// </summary>
        public bool SaveEnrollmentSettings(string serverUrl, string groupId, string emailId, string deviceUdid, string settings)
        {
            // This goes to the five-string overload, which encrypts only the settings value with
            // the instance key.
            return ExecuteTunnelIpcSetStringApi<bool>("SaveEnrollmentSettings", serverUrl, groupId, emailId, deviceUdid, settings);
        }

        #endregion
    }
}
