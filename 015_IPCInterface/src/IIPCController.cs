/*
 * Declares the calls the UI can make on the tunnel service. They cover reading tunnel,
 * configuration and enrollment state; changing log level, tracing and the tunnel toggle; the SAML
 * and MFA handoff; choosing a profile; enrolling and unenrolling; and writing diagnostics to paths
 * the caller gives. Only GetAutoDiscoveryDetails returns a Task, so the caller awaits it. Only
 * ProcessHmacTokenRequest returns a second value, through its out parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Enrollment.Entity;
using VPNCommon;

namespace IPCInterface
{
    /// <summary>
    /// What the service publishes to the UI, over .NET Remoting (TunnelClientControlInterface) or
    /// gRPC (TunnelGrpcClient). The UI looks members up by name, so none is overloaded.
    /// </summary>
    public interface IIPCController
    {
        TUNNEL_CONFIG_STATE GetConfigState();
        VPN_STATE GetConnectionState();
        bool GetDesktopNotificationFlag();
        bool BypassCaptivePortalUrl(string url);
        bool RemoveCaptivePortalRedirectUrlInExcludeFQDNList();
        VPN_DISCONNECTED_REASON GetDisconnectReason();
        LOG_LEVEL GetLogLevel();
        string GetTunnelServerUrl();
        bool GetSAMLRedirectURLFlag();
        string GetSAMLRedirectURL();
        bool SendMFADatatoServer(string data);
        bool ResetSAMLRedirectURLandURLFlag();
        bool OnSamlUIError();
        bool RapidDtrEnabled();
        bool SetTunnelLogLevel(LOG_LEVEL nLevel);
        KERNEL_TRACE_STATE StartStopKernelTracing(int nStartStop);
        TUNNEL_STATE ToggleTunnel(int toggleTunnel);
        KERNEL_TRACE_STATE GetKernelTraceSessionState();
        bool GetIsAppInstalledfromPFN(string pFN);
        string GetConfigMode();
        string GetManagementServerUrl();
        RecentActivity GetRecentActivity();
        string GetConnectionName();
        TUNNEL_STATE GetTunnelState();
        bool GetKernelTracingConfig();
        bool GetToggleTunnelConfig();
        bool GetHideAccessPaneConfig();
        /// <summary>
        /// PROFILE_CONF_STATUS is a set of bits that ConfigurationValidator ORs together, so one
        /// result can carry several faults, such as a missing tunnel configuration and a missing
        /// server certificate.
        /// </summary>
        PROFILE_CONF_STATUS ValidateDeviceConfigurationStatus();
        TrafficRules GetDeviceTrafficRules();
        Tuple<List<string>, string> GetProfileFriendlyNames();
        bool SetActiveProfile(string profileFriendlyName);
        Task<AutoDiscoveryResponseEntity> GetAutoDiscoveryDetails(string email);
        EnrolledDeviceDetails GetEnrolledDeviceDetails();
        string GetDeviceUdid();
        bool IsUserProfileEnabled();
        bool SaveEnrollmentSettings(string serverUrl, string groupId, string emailId, string deviceUdid, string settings);
        bool SetEnrollmentStatus(int status);
        bool UnenrollDevice(int status);
        bool GetEnrollmentStatus();
        DateTime GetLastSyncTime();
        DateTime GetConnectedSinceUtc();
        /// <summary>
        /// The bool tells whether the request succeeded, and statusMessage carries the text to show
        /// for that outcome.
        /// </summary>
        bool ProcessHmacTokenRequest(out string statusMessage);
        bool ExportRegistries(string exportPath);
        bool ExportNetworkInformation(string exportPath);
        bool ZipIt(string sourcepath, string exportPath);
        bool ExitUI();
        bool IsCaptivePortalDetectionEnabled();
    }
}
