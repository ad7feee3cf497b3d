/*
 * Serves as the controller object a UI process calls over IPC to query and drive the tunnel
 * service. Nearly every method forwards to static members of EvviNoTunnel, Util, Utilities,
 * Configuration or ConfigurationValidator, so the class holds no state of its own beyond a logger.
 * Many methods wrap the forwarded call in try/catch, log the exception and return a fixed fallback
 * value, so the caller gets an ordinary result instead of a remote fault. The plain forwarders
 * without a try block let exceptions reach the caller. The diagnostic export methods run each
 * supplied path through IsSafePath before writing anything.
 */
using System;
using VPNCommon;
using VPNUtils;
using IPCInterface;
using System.Collections.Generic;
using Newtonsoft.Json;
using AgentEnrollment.Processor;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Enrollment.Entity;

namespace BradaDor
{
    /// <summary>
    /// Because the class derives from MarshalByRefObject, a remote caller holds a proxy and each
    /// call executes inside this service's process.
    /// </summary>
    public class TunnelClientControlInterface : MarshalByRefObject, IIPCController
    {
        private readonly Log4Net logger = Log4Net.GetLogger();

        public TUNNEL_CONFIG_STATE GetConfigState()
        {
            return EvviNoTunnel.GetConfigStatus();
        }

        public VPN_STATE GetConnectionState()
        {
            try
            {
                return EvviNoTunnel.GetConnectionStatus();
            }
            catch (Exception ex)
            {
                // A failure is reported as VPN_CONNECTING, so the caller sees a transient state
                // rather than an exception.
                logger.LogException(ex, "Exception occurred while getting connection state.");
                return VPN_STATE.VPN_CONNECTING;
            }
        }

        public bool GetDesktopNotificationFlag()
        {
            try
            {
                return EvviNoTunnel.GetDesktopNotificationFlag();
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred GetDesktopNotificationFlag.");
            }
            // This is reached only when the forwarded call throws.
            return false;
        }

        public bool BypassCaptivePortalUrl(string url)
        {
            try
            {
                throw new NotImplementedException("BypassCaptivePortalUrl is not supported in TunnelClientControlInterface.");
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred while bypassing captive portal URL.");
                return false;
            }
        }

        public bool RemoveCaptivePortalRedirectUrlInExcludeFQDNList()
        {
            try
            {
                throw new NotImplementedException("RemoveCaptivePortalRedirectUrlInExcludeFQDNList is not supported in TunnelClientControlInterface.");
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred while RemoveCaptivePortalRedirectUrlInExcludeFQDNList captive portal URL.");
                return false;
            }
        }

        public VPN_DISCONNECTED_REASON GetDisconnectReason()
        {
            try
            {
                return EvviNoTunnel.GetDisconnectReason();
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred while getting disconnect reason");
                // A failed lookup maps to the UNKNOWN reason instead of propagating.
                return VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISCONNECT_REASON_UNKNOWN;
            }
        }

        public LOG_LEVEL GetLogLevel()
        {
            try
            {
                return EvviNoTunnel.GetLogLevel();
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred while getting log level.");
                // LOG_LVL_NONE is the fallback when the level cannot be read.
                return LOG_LEVEL.LOG_LVL_NONE;
            }
        }

        public string GetTunnelServerUrl()
        {
            try
            {
                return EvviNoTunnel.GetTunnelServerUrl();
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred while getting tunnel server url.");
                // An empty string tells the caller that no server URL could be read.
                return string.Empty;
            }
        }

        public bool GetSAMLRedirectURLFlag()
        {
            try
            {
                return EvviNoTunnel.GetSAMLRedirectURLFlag();
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred while getting SAML redirect URL flag. ");
            }
            return false;
        }

        public string GetSAMLRedirectURL()
        {
            try
            {
                return EvviNoTunnel.GetSAMLRedirectURL();
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred while getting SAML redirect URL.");
            }
            // The fallback is a one-space string rather than string.Empty, so string.IsNullOrEmpty
            // returns false for it while string.IsNullOrWhiteSpace returns true.
            return " ";
        }

        /// <summary>
        /// There is no try block here or in the next forwarder, so exceptions from the tunnel class
        /// reach the IPC caller.
        /// </summary>
        public bool SendMFADatatoServer(string data)
        {
            return EvviNoTunnel.SendMFADatatoServer(data);
        }

        public bool ResetSAMLRedirectURLandURLFlag()
        {
            return EvviNoTunnel.ResetSAMLRedirectURLandURLFlag();
        }

        public bool OnSamlUIError()
        {
            try
            {
                EvviNoTunnel.OnSamlUIError();
                // Returns true only when OnSamlUIError completes without throwing.
                return true;
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred OnSAML UI Error.");
                return false;
            }
        }

        public bool RapidDtrEnabled()
        {
            return Util.RapidDtrEnabled();
        }

        public bool SetTunnelLogLevel(LOG_LEVEL nLevel)
        {
            try
            {
                // The requested level is logged before the change is applied, so the log records
                // the request even when the change fails.
                logger.DumpLog("SetTunnelLogLevel Level={0}", new object[] { nLevel });
                return EvviNoTunnel.SetTunnelLogLevel(nLevel);
            }
            catch (Exception ex)
            {
                logger.LogException(ex, String.Format("SetTunnelLogLevel Exception: {0}", nLevel));
            }
            return false;
        }

        public KERNEL_TRACE_STATE StartStopKernelTracing(int nStartStop)
        {
            KERNEL_TRACE_STATE res = KERNEL_TRACE_STATE.IN_PROGRESS;

            try
            {
                // Convert.ToBoolean maps 0 to false and any nonzero value to true; for example, 2
                // becomes true before it is passed to StartKernelTrace.
                var bStartStop = Convert.ToBoolean(nStartStop);
                logger.DumpLog("StartStopKernelTrace bStartStop={0}", new object[] { bStartStop });
                res = EvviNoTunnel.StartKernelTrace(bStartStop);
            }
            catch (Exception ex)
            {
                // res keeps its IN_PROGRESS starting value when the call throws.
                logger.LogException(ex, String.Format("Exception occurred while start/stop kernel tracing: {0}", nStartStop));
            }

            return res;
        }

        public TUNNEL_STATE ToggleTunnel(int toggleTunnel)
        {
            TUNNEL_STATE res = TUNNEL_STATE.NOCHANGE;
            try
            {
                // 0 becomes false and any nonzero value becomes true; the log line below records
                // the raw integer rather than the converted flag.
                var enableToggleTunnel = Convert.ToBoolean(toggleTunnel);
                logger.DumpLog("ToggleTunnel toggleTunnel={0}", new object[] { toggleTunnel });
                res = EvviNoTunnel.ToggleTunnel(enableToggleTunnel);
            }
            catch (Exception ex)
            {
                // res stays NOCHANGE, so a failure reads as "no change in tunnel state".
                logger.LogException(ex, String.Format("Exception occurred while toggling tunnel to:{0}", toggleTunnel));
            }
            return res;
        }

        public KERNEL_TRACE_STATE GetKernelTraceSessionState()
        {
            try
            {
                return EvviNoTunnel.GetKernelTraceState();
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred while getting kernet trace state.");
            }
            // Reached only after an exception, which makes the state read as IN_PROGRESS.
            return KERNEL_TRACE_STATE.IN_PROGRESS;
        }

        public bool GetIsAppInstalledfromPFN(string pFN)
        {
            // There is no try block; null and an empty list both yield false, and any non-empty
            // list yields true.
            List<string> installedAppPath = Utilities.GetFullFilePathsFromPFN(pFN);
            if (installedAppPath != null && installedAppPath.Count > 0)
            {
                return true;
            }
            return false;
        }

        public string GetConfigMode()
        {
            // Returns the raw configuration string with no parsing or fallback.
            return Configuration.GetInstance()["config_mode"];
        }
        public string GetManagementServerUrl()
        {
            try
            {
                // The value is read as a string with string.Empty as its default, so a missing
                // value fails the check below.
                object value = Util.FetchConfigurationFromRegistry("SOFTWARE\\EvviNo Tunnel\\Tunnel", "TunnelConfigurationSyncEndpointUrl", string.Empty, typeof(string), false);
                if (!string.IsNullOrEmpty(value?.ToString()) && Uri.TryCreate(value.ToString(), UriKind.Absolute, out Uri uri))
                {
                    return uri.GetLeftPart(UriPartial.Authority);
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred while getting management server url.");
            }
            return string.Empty;
        }

        public RecentActivity GetRecentActivity()
        {
            try
            {

                return EvviNoTunnel.GetRecentActivityData();
            }
            catch (Exception)
            {
                // Exceptions here are swallowed without logging, and the caller gets a
                // default-constructed RecentActivity.
                return new RecentActivity();
            }
        }

        public string GetConnectionName()
        {
            return Configuration.GetInstance()["tunnel_config_friendly_name"];
        }

        public TUNNEL_STATE GetTunnelState()
        {
            TUNNEL_STATE tunnelState = TUNNEL_STATE.NOCHANGE;
            try
            {
                tunnelState = EvviNoTunnel.GetTunnelState();
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred while getting tunnel state.");
            }
            // Stays NOCHANGE if the lookup throws.
            return tunnelState;
        }

        public bool GetKernelTracingConfig()
        {
            //Read the configuration for kernel tracing
            try
            {
                var tracingConfig = VPNCommon.Configuration.GetInstance()["kernel_tracing_feature"];
                logger.TraceLog("Tunnel::GetKernelTracingConfig {0}", new object[] { tracingConfig });
                // bool.Parse accepts only "true" or "false" text, ignoring case; any other value
                // throws, and the catch below turns that into false.
                return bool.Parse(tracingConfig.ToLower());
            }
            catch(Exception ex)
            {
                logger.LogException(ex, "Tunnel::GetKernelTracingConfig invalid value in configuration, return false by default");
            }
            return false;
        }

        public bool GetToggleTunnelConfig()
        {
            //Read the configuration for tunnel toggle
            try
            {
                var tunnelToggleConfig = VPNCommon.Configuration.GetInstance()["toggle_tunnel_feature"];
                logger.TraceLog("Tunnel::GetToggleTunnelConfig {0}", new object[] { tunnelToggleConfig });
                // bool.Parse already ignores case, so this behaves the same as the lowercased
                // parse above; unparsable text also ends in false.
                return bool.Parse(tunnelToggleConfig);
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Tunnel::GetToggleTunnelConfig invalid value in configuration, return false by default");
            }
            return false;
        }

        public bool GetHideAccessPaneConfig()
        {
            try
            {
                var accessPaneConfig = Configuration.GetInstance()["hide_access_pane"];
                logger.TraceLog("Tunnel::GetHideAccessPaneConfig {0}", new object[] { accessPaneConfig });
                // TryParse does not throw on bad text, so an invalid value gives false through the
                // && without reaching the catch.
                return bool.TryParse(accessPaneConfig, out var state) && state;
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Tunnel::GetHideAccessPaneConfig invalid value in configuration, return false by default");
            }
            return false;
        }

        public PROFILE_CONF_STATUS ValidateDeviceConfigurationStatus()
        {
            // Device enrollement is the same for both device and profile mode, so no water mark need to check for profile mode
            return ConfigurationValidator.ValidateDeviceConfigurationStatus(Util.IsInteractiveUserLoggedIn());
        }

        public TrafficRules GetDeviceTrafficRules()
        {
            // The validator's return value is discarded and only the out parameter is returned.
            // The profile flag uses the same condition as IsUserProfileEnabled.
            ConfigurationValidator.ValidateDeviceTrafficRulesEx(out var trafficRules, Util.IsInteractiveUserLoggedIn() && Util.IsUserProfileEnable());
            return trafficRules;
        }

        public Tuple<List<string>, string> GetProfileFriendlyNames()
        {
            return Utilities.GetProfileFriendlyNames();
        }

        public bool SetActiveProfile(string profileFriendlyName)
        {
            return Utilities.SetActiveProfile(profileFriendlyName);
        }

        public async Task<AutoDiscoveryResponseEntity> GetAutoDiscoveryDetails(string email)
        {
            AutoDiscoveryResponseEntity autoDisEntity = null;
            try
            {
                string pattern = @"^[a-zA-Z0-9._%-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,4}$";

                // Non-matching input returns null without any network call. A null email makes
                // Regex.IsMatch throw, which is caught, so null is returned.
                if (Regex.IsMatch(email, pattern))
                {
                    var hostUrlResponse = await EnrollmentProcessor.DiscoveryHostGroupAsync(email.Split('@')[1]);
                    // A deserialization failure is logged by the catch below, and null is
                    // returned.
                    autoDisEntity = JsonConvert.DeserializeObject<AutoDiscoveryResponseEntity>(hostUrlResponse.Response);
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex, nameof(GetAutoDiscoveryDetails));
            }
            return autoDisEntity;
        }

        /// <summary>
        /// This method and the plain forwarders below it have no try block, so exceptions from the
        /// tunnel class pass straight to the IPC caller.
        /// </summary>
        public EnrolledDeviceDetails GetEnrolledDeviceDetails()
        {
            return EvviNoTunnel.GetEnrollmentDeviceDetails();
        }

        public string GetDeviceUdid()
        {
            return EvviNoTunnel.GetDeviceUdid();
        }

        public bool IsUserProfileEnabled()
        {
            // Both conditions must hold; a profile setting with nobody logged in interactively
            // reports false.
            return Util.IsInteractiveUserLoggedIn() && Util.IsUserProfileEnable();
        }

        public bool SaveEnrollmentSettings(string serverUrl, string groupId, string emailId, string udid, string settings)
        {
            return EvviNoTunnel.SaveEnrollmentSettings(serverUrl, groupId, emailId, udid, settings);
        }

        public bool SetEnrollmentStatus(int status)
        {
            return EvviNoTunnel.SetEnrollmentStatus(status);
        }

        public bool UnenrollDevice(int status)
        {
            return EvviNoTunnel.UnenrollDevice(status);
        }

        public bool GetEnrollmentStatus()
        {
            return EvviNoTunnel.GetEnrollmentStatus();
        }

        public DateTime GetLastSyncTime()
        {
            return EvviNoTunnel.GetLastSyncTime();
        }

        public DateTime GetConnectedSinceUtc()
        {
            return EvviNoTunnel.GetConnectedSinceUtc();
        }

        /// <summary>
        /// Three outcomes are possible: an existing token returns TokenFound without contacting the
        /// agent, a failed agent status check returns AgentStatusError, and otherwise a new token
        /// is requested and stored. statusMessage is assigned on every path, as the out parameter
        /// requires.
        /// </summary>
        public bool ProcessHmacTokenRequest(out string statusMessage)
        {
            // Stays false when an exception cuts the request short.
            var result = false;
            try
            {
                //Get hmac token and check if we already have it
                var hmac = EvviNoTunnel.GetHmac();
                // Trimming means a whitespace-only stored value counts as missing and triggers a
                // new request.
                if (!string.IsNullOrEmpty(hmac?.Trim()))
                {
                    logger.DebugLog("Got hmac token.");
                    statusMessage = "TokenFound";
                    return true;
                }

                if (!RegistryHelper.GetUemHubAgentStatus())
                {
                    statusMessage = "AgentStatusError";
                    return false;
                }

                // Invoke async task - HmacHelper in agent, to get the hmac token. Request,  runs until result.
                var hmacToken = HmacHelper.ProcessHmacTokenRequest("com.ws1.windows-tunnel")?.Result;
                result = EvviNoTunnel.StoreHmac(hmacToken);

                statusMessage = result ? "TokenFound" : "ErrorOccurred";
                if (result)
                {
                    logger.DebugLog("Got hmac token.");
                }
                else
                {
                    logger.DebugLog("HMAC save failed.");
                }
            }
            catch (Exception exception)
            {
                logger.LogException(exception, nameof(ProcessHmacTokenRequest));
                statusMessage = "ErrorOccurred";
            }
            return result;
        }

        public bool ExportRegistries(string exportPath)
        {
            try
            {
                // Normalize and validate path to prevent path traversal
                if (!VPNUtils.Utilities.IsSafePath(exportPath))
                {
                    return false;
                }

                // Each export writes a fixed file name under exportPath, so repeated exports to
                // the same folder target the same four files.
                Utilities.ExportRegistry($"{exportPath}\\TunnelReg.txt", "SOFTWARE\\EvviNo Tunnel\\Tunnel");
                Utilities.ExportRegistry($"{exportPath}\\DnsPolicyConfig.txt", "SOFTWARE\\Policies\\Microsoft\\Windows NT\\DNSClient\\DnsPolicyConfig");

                //IPv6
                Utilities.ExportRegistry($"{exportPath}\\Tcpip6.txt", "SYSTEM\\CurrentControlSet\\Services\\Tcpip6\\Parameters");

                //IPv4
                Utilities.ExportRegistry($"{exportPath}\\Tcpip.txt", "SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters");

            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occurred ExportRegistries.");
            }

            return true;
        }

        public bool ExportNetworkInformation(string exportPath)
        {
            try
            {
                // Normalize and validate path to prevent path traversal
                if (!VPNUtils.Utilities.IsSafePath(exportPath))
                {
                    return false;
                }

                // The exports run in sequence; if a later one throws, files from earlier ones stay
                // on disk and false is returned.
                Utilities.ExportDnsClientServerAddressInfo($"{exportPath}\\DnsClientServerAddressInfo.txt");
                Utilities.ExportIpconfigAllInformation($"{exportPath}\\IpconfigAllInfo.txt");
                Utilities.ExportRoutePrintInformation($"{exportPath}\\RoutePrintInfo.txt");
           
                return true;
            }
            catch (Exception ex)
            {
                logger.ErrorLog("ExportNetworkInformation. Exception:{0}", new object[] { ex });
                return false;
            }
        }

        public bool ZipIt(string sourcepath, string exportPath)
        {
            // Normalize and validate paths to prevent path traversal
            if (!VPNUtils.Utilities.IsSafePath(sourcepath) || !VPNUtils.Utilities.IsSafePath(exportPath))
            {
                return false;
            }

            return Utilities.ZipIt(sourcepath, exportPath);
        }

        public bool ExitUI()
        {
            // Returns false only when the exit status is not set, the configuration is not in
            // TunVpn mode, and the device is enrolled through either check; otherwise it returns
            // true. For example, an unset exit status with hub enrollment and no TunVpn mode gives
            // false, and the same state in TunVpn mode gives true.
            return (!EvviNoTunnel.GetExitStatus() && !Configuration.GetInstance().IsTunVpnMode() &&
                (Util.GetEnrollmentStatus() || Util.GetHubEnrollmentStatus())) ? false : true;
        }

        public bool IsCaptivePortalDetectionEnabled()
        {
            return false;
        }
    }
}
