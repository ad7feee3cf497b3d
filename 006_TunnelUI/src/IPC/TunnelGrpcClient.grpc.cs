/*
 * Connects a UI-side controller interface to a tunnel service over gRPC on a named pipe,
 * forwarding each call and converting its reply. The constructor stores the key and tries to open
 * the channel once, guarded by a flag that Dispose clears. Each forwarding method builds one
 * request message and makes a blocking stub call. It turns the reply into the VPNCommon shape by
 * enum casts, XML deserialization, Unix-time conversion or list copying. Callers normally use the
 * DispatchProxy from GetIPCController, which reruns initialization before every call and encrypts
 * two sensitive string arguments with the key before they reach this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grpc.Net.Client;
using Grpc.Core;
using System.IO;
using System.Reflection;

namespace TunnelUI.IPC
{
    public class TunnelGrpcClient : IPCInterface.IIPCController, IDisposable
    {
        /// <summary>
        /// Pipe name handed to NamedPipesGrpcChannel.CreateChannel in InitializeIpcClient; every
        /// forwarding method reaches whatever endpoint listens under this name.
        /// </summary>
        private const string TunnelGrpcNamepipe = "WsoTunclientGrpc";
        private static VPNCommon.Log4Net logger = VPNCommon.Log4Net.GetLogger();
        /// <summary>
        /// Kept only so GetIPCController can pass it to the proxy; methods called directly on this
        /// object send their arguments unencrypted.
        /// </summary>
        private string key = null;
        /// <summary>
        /// Set only after both the channel and the stub exist, so a failed attempt leaves it false
        /// and the next InitializeIpcClient call tries again; Dispose resets it so a later call
        /// reconnects.
        /// </summary>
        private bool grpcClientCreated = false;
        /// <summary>
        /// Must be non-null before any forwarding method runs, since none of them check it; the
        /// proxy's pre-call initialization is what normally guarantees that.
        /// </summary>
        private TunnelGrpc.TunApi.TunApiClient grpcController;
        private GrpcChannel channel;

        /// <summary>
        /// Connection failures here are logged inside InitializeIpcClient rather than thrown, so
        /// construction succeeds even when the service is unreachable.
        /// </summary>
        public TunnelGrpcClient(string key)
        {
            this.key = key;
            InitializeIpcClient();
        }

        /// <summary>
        /// Calling this twice is harmless because of the null check. After disposal, a call made
        /// through the proxy builds a fresh channel, since the cleared flag lets
        /// InitializeIpcClient run again.
        /// </summary>
        public void Dispose()
        {
            if (channel != null)
            {
                channel.Dispose();
                channel = null;
            }

            grpcController = null;
            grpcClientCreated = false;
        }

        /// <summary>
        /// The delegate is bound to this instance, so the proxy's retries and this object's Dispose
        /// act on the same channel and flag.
        /// </summary>
        public IPCInterface.IIPCController GetIPCController()
        {
            return TunnelIpcControllerProxy.CreateProxy(this, InitializeIpcClient, key);
        }

        public VPNCommon.VPN_STATE GetConnectionState()
        {
            var request = new TunnelGrpc.Empty();
            // The numeric reply value is cast straight to the VPNCommon enum, so both sides must
            // keep identical numbering; an unknown number becomes an unnamed enum value instead of
            // throwing.
            return (VPNCommon.VPN_STATE)grpcController.GetConnectionState(request).State;
        }

        public VPNCommon.VPN_DISCONNECTED_REASON GetDisconnectReason()
        {
            var request = new TunnelGrpc.Empty();
            return (VPNCommon.VPN_DISCONNECTED_REASON)grpcController.GetDisconnectReason(request).Reason;
        }

        public VPNCommon.LOG_LEVEL GetLogLevel()
        {
            var request = new TunnelGrpc.Empty();
            return (VPNCommon.LOG_LEVEL)grpcController.GetLogLevel(request).Level;
        }

        public bool SetTunnelLogLevel(VPNCommon.LOG_LEVEL nLevel)
        {
            // Same numeric mapping as the getters, in the other direction: the local level's value
            // is cast into the gRPC enum.
            var request = new TunnelGrpc.LogLevelRequest { Level = (TunnelGrpc.LogLevel)nLevel };
            return grpcController.SetTunnelLogLevel(request).Value;
        }

        public VPNCommon.KERNEL_TRACE_STATE StartStopKernelTracing(int nStartStop)
        {
            // The integer is sent as-is; what a given value means is decided by the service.
            var request = new TunnelGrpc.IntValue { Value = nStartStop };
            return (VPNCommon.KERNEL_TRACE_STATE)grpcController.StartStopKernelTracing(request).State;
        }

        public VPNCommon.KERNEL_TRACE_STATE GetKernelTraceSessionState()
        {
            var request = new TunnelGrpc.Empty();
            return (VPNCommon.KERNEL_TRACE_STATE)grpcController.GetKernelTraceSessionState(request).State;
        }

        public VPNCommon.TUNNEL_STATE ToggleTunnel(int toggleTunnel)
        {
            var request = new TunnelGrpc.IntValue { Value = toggleTunnel };
            return (VPNCommon.TUNNEL_STATE)grpcController.ToggleTunnel(request).State;
        }

        public VPNCommon.TUNNEL_STATE GetTunnelState()
        {
            var request = new TunnelGrpc.Empty();
            return (VPNCommon.TUNNEL_STATE)grpcController.GetTunnelState(request).State;
        }

        public bool GetSAMLRedirectURLFlag()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetSAMLRedirectURLFlag(request).Value;
        }

        public string GetSAMLRedirectURL()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetSAMLRedirectURL(request).Value;
        }

        public bool ResetSAMLRedirectURLandURLFlag()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.ResetSAMLRedirectURLandURLFlag(request).Value;
        }

        public bool SendMFADatatoServer(string data)
        {
            // When reached through the proxy, data is already encrypted with the key, so the
            // service receives ciphertext.
            var request = new TunnelGrpc.StringValue { Value = data };
            return grpcController.SendMFADatatoServer(request).Value;
        }

        public bool RapidDtrEnabled()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.RapidDtrEnabled(request).Value;
        }

        public bool OnSamlUIError()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.OnSamlUIError(request).Value;
        }

        public bool GetKernelTracingConfig()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetKernelTracingConfig(request).Value;
        }

        public bool GetToggleTunnelConfig()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetToggleTunnelConfig(request).Value;
        }

        public bool GetHideAccessPaneConfig()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetHideAccessPaneConfig(request).Value;
        }

        public VPNCommon.PROFILE_CONF_STATUS ValidateDeviceConfigurationStatus()
        {
            var request = new TunnelGrpc.Empty();
            return (VPNCommon.PROFILE_CONF_STATUS)grpcController.ValidateDeviceConfigurationStatus(request).Status;
        }

        public VPNCommon.TrafficRules GetDeviceTrafficRules()
        {
            var request = new TunnelGrpc.Empty();
            var response = grpcController.GetDeviceTrafficRules(request);

            // Parse the XML payload from gRPC (deserialize into VPNCommon.TrafficRules)
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(VPNCommon.TrafficRules));
            // XmlSerializer throws InvalidOperationException on an empty or malformed payload, and
            // nothing here catches it, so the caller sees the exception.
            using (var stringReader = new StringReader(response.XmlPayload))
            {
                return (VPNCommon.TrafficRules)serializer.Deserialize(stringReader);
            }
        }

        public Tuple<List<string>, string> GetProfileFriendlyNames()
        {
            var request = new TunnelGrpc.Empty();
            var response = grpcController.GetProfileFriendlyNames(request);
            // The repeated field is copied into a new List, so the caller can change it freely;
            // Item2 carries the service's active profile name.
            return new Tuple<List<string>, string>(new List<string>(response.Names), response.ActiveProfile);
        }

        public bool SetActiveProfile(string profileFriendlyName)
        {
            var request = new TunnelGrpc.StringValue { Value = profileFriendlyName };
            return grpcController.SetActiveProfile(request).Value;
        }

        public bool GetIsAppInstalledfromPFN(string pFN)
        {
            var request = new TunnelGrpc.StringValue { Value = pFN };
            return grpcController.GetIsAppInstalledfromPFN(request).Value;
        }

        public async Task<Enrollment.Entity.AutoDiscoveryResponseEntity> GetAutoDiscoveryDetails(string email)
        {
            // Note: Auto discovery is not implemented in gRPC API
            throw new NotImplementedException("GetAutoDiscoveryDetails is not implemented in gRPC API");
        }

        public bool SaveEnrollmentSettings(string serverUrl, string groupId, string emailId, string deviceUdid, string settings)
        {
            // Settings arrives here already encrypted when called through the proxy; the other
            // four fields go out as given.
            var request = new TunnelGrpc.EnrollmentSettings
            {
                ServerUrl = serverUrl,
                GroupId = groupId,
                EmailId = emailId,
                DeviceUdid = deviceUdid,
                Settings = settings
            };
            return grpcController.SaveEnrollmentSettings(request).Value;
        }

        public bool SetEnrollmentStatus(int status)
        {
            var request = new TunnelGrpc.IntValue { Value = status };
            return grpcController.SetEnrollmentStatus(request).Value;
        }

        public VPNCommon.EnrolledDeviceDetails GetEnrolledDeviceDetails()
        {
            var request = new TunnelGrpc.Empty();
            
            var response = grpcController.GetEnrolledDeviceDetails(request);
            // LastUpdateTime is in Unix seconds and is shown in the machine's local zone, e.g.
            // 3600 becomes one hour after the epoch shifted by the local offset. Unlike
            // GetLastSyncTime, zero gets no special case.
            return new VPNCommon.EnrolledDeviceDetails(
                response.EnrollmentServer,
                response.GroupId,
                response.UserName,
                DateTimeOffset.FromUnixTimeSeconds(response.LastUpdateTime).LocalDateTime);
        }

        public bool GetEnrollmentStatus()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetEnrollmentStatus(request).Value;
        }

        public bool ProcessHmacTokenRequest(out string statusMessage)
        {
            var request = new TunnelGrpc.Empty();
            var response = grpcController.ProcessHmacToken(request);
            statusMessage = response.StatusMessage;
            // statusMessage is assigned before returning, so callers get the service's text
            // whether Success is true or false.
            return response.Success;
        }

        public bool UnenrollDevice(int status)
        {
            var request = new TunnelGrpc.IntValue { Value = status };
            return grpcController.UnenrollDevice(request).Value;
        }

        public VPNCommon.TUNNEL_CONFIG_STATE GetConfigState()
        {
            var request = new TunnelGrpc.Empty();
            return (VPNCommon.TUNNEL_CONFIG_STATE)grpcController.GetConfigState(request).State;
        }

        public string GetConfigMode()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetConfigMode(request).Value;
        }

        public string GetTunnelServerUrl()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetTunnelServerUrl(request).Value;
        }

        public string GetDeviceUdid()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetDeviceUdid(request).Value;
        }

        public bool IsUserProfileEnabled()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.IsUserProfileEnabled(request).Value;
        }

        public bool ExitUI()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.ExitUI(request).Value;
        }

        public DateTime GetLastSyncTime()
        {
            var request = new TunnelGrpc.Empty();
            var response = grpcController.GetLastSyncTime(request);
            // Return DateTime.MinValue if timestamp is 0 (no sync has occurred)
            if (response.Timestamp == 0)
            {
                return DateTime.MinValue;
            }
            // DateTimeOffset.DateTime yields the UTC clock time with Kind Unspecified. This
            // differs from GetConnectedSinceUtc, whose result has Kind Utc, so conversions such as
            // ToLocalTime treat the two results differently.
            return DateTimeOffset.FromUnixTimeSeconds(response.Timestamp).DateTime;
        }

        public DateTime GetConnectedSinceUtc()
        {
            var request = new TunnelGrpc.Empty();
            var response = grpcController.GetConnectedSinceUtc(request);
            // Return DateTime.MinValue if timestamp is 0 (not connected)
            if (response.Timestamp == 0)
            {
                return DateTime.MinValue;
            }
            // UtcDateTime marks the result Kind Utc; for example, a timestamp of 60 becomes one
            // minute past the epoch in UTC.
            return DateTimeOffset.FromUnixTimeSeconds(response.Timestamp).UtcDateTime;
        }

        public bool ExportRegistries(string exportPath)
        {
            try
            {
                // A path rejected by IsSafePath returns false without contacting the service.
                if (!VPNUtils.Utilities.IsSafePath(exportPath))
                    return false;

                var request = new TunnelGrpc.ExportPathRequest { ExportPath = exportPath };
                // Any failure, including a gRPC RpcException, lands in the catch below and becomes
                // false, so callers cannot tell a rejected path from a transport error.
                return grpcController.ExportRegistries(request).Value;
            }
            catch (Exception ex)
            {
                logger.ErrorLog("ExportRegistries. Exception:{0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern as ExportRegistries: path check first, then one call, with
        /// every exception logged and turned into false.
        /// </summary>
        public bool ExportNetworkInformation(string exportPath)
        {
            try
            {
                if (!VPNUtils.Utilities.IsSafePath(exportPath))
                    return false;

                var request = new TunnelGrpc.ExportPathRequest { ExportPath = exportPath };
                return grpcController.ExportNetworkInformation(request).Value;
            }
            catch (Exception ex)
            {
                logger.ErrorLog("ExportNetworkInformation. Exception:{0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Unlike the two export methods, neither path is checked here and exceptions are not
        /// caught, so gRPC errors reach the caller.
        /// </summary>
        public bool ZipIt(string sourcepath, string exportPath)
        {
            var request = new TunnelGrpc.ZipRequest { SourcePath = sourcepath, ExportPath = exportPath };
            return grpcController.ZipIt(request).Value;
        }

        public bool GetDesktopNotificationFlag()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetDesktopNotificationFlag(request).Value;
        }

        public bool RemoveCaptivePortalRedirectUrlInExcludeFQDNList()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.RemoveCaptivePortalRedirectUrlInExcludeFQDNList(request).Value;
        }

        public bool BypassCaptivePortalUrl(string url)
        {
            var request = new TunnelGrpc.StringValue { Value = url };
            return grpcController.BypassCaptivePortalUrl(request).Value;
        }

        public bool IsCaptivePortalDetectionEnabled()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.IsCaptivePortalDetectionEnabled(request).Value;
        }

        /// <summary>
        /// Safe to call repeatedly: once the flag is set it returns at once. Exceptions are logged
        /// and swallowed, so callers learn of a failed setup only when grpcController is still null
        /// at the next forwarding call.
        /// </summary>
        private void InitializeIpcClient()
        {
            if (grpcClientCreated)
            {
                return;
            }

            try
            {
                channel = NamedPipesGrpcChannel.CreateChannel(TunnelGrpcNamepipe);
                var tunApiClient = new TunnelGrpc.TunApi.TunApiClient(channel);
                // Both assignments come after the stub is built, so an exception in CreateChannel
                // or the stub constructor leaves the flag false and allows a retry.
                grpcClientCreated = true;
                grpcController = tunApiClient;
            }
            catch (Exception ex)
            {
                logger.LogException(ex);
            }
        }

        public VPNCommon.RecentActivity GetRecentActivity()
        {
            var request = new TunnelGrpc.Empty();
            var response = grpcController.GetRecentActivity(request);

            // The gRPC service returns a list of items, but the IPC interface expects a RecentActivity object.
            // We need to construct a RecentActivity object from the returned list.
            var recentActivity = new VPNCommon.RecentActivity();

            // A missing reply or item list yields an empty RecentActivity rather than null.
            if (response?.Items != null)
            {
                foreach (var item in response.Items)
                {
                    // Items are copied field by field, in the order the service returned them.
                    recentActivity.RecentActivityList.Add(new VPNCommon.RecentActivityItem
                    {
                        Time = item.Time,
                        Application = item.Application,
                        Tunnel = item.Tunnel,
                        Destination = item.Destination
                    });
                }
            }

            return recentActivity;
        }

        public string GetManagementServerUrl()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetManagementServerUrl(request).Value;
        }

        public string GetConnectionName()
        {
            var request = new TunnelGrpc.Empty();
            return grpcController.GetConnectionName(request).Value;
        }
    }

    /// <summary>
    /// DispatchProxy-based proxy for TunnelGrpcClient to auto-initialize controller before each call and encrypt sensitive args.
    /// </summary>
    public class TunnelIpcControllerProxy : System.Reflection.DispatchProxy
    {
        /// <summary>
        /// The real client that every intercepted call is finally forwarded to.
        /// </summary>
        private IPCInterface.IIPCController ipcController;
        private string key;
        /// <summary>
        /// Run at the start of every intercepted call; for this client it is InitializeIpcClient,
        /// so a failed or disposed connection is retried on the next call.
        /// </summary>
        private System.Action initialize;

        /// <summary>
        /// DispatchProxy.Create builds an instance through a parameterless constructor, so the
        /// callback, target and key can only be set after creation; the as-cast exposes those
        /// private fields.
        /// </summary>
        public static IPCInterface.IIPCController CreateProxy(IPCInterface.IIPCController target, System.Action initialize, string key)
        {
            // Create a proxy instance that implements IIPCController so it can be assigned to IIPCController.
            var proxy = System.Reflection.DispatchProxy.Create<IPCInterface.IIPCController, TunnelIpcControllerProxy>() as TunnelIpcControllerProxy;
            proxy.initialize = initialize;
            proxy.ipcController = target;
            proxy.key = key;
            return proxy as IPCInterface.IIPCController;
        }

        /// <summary>
        /// Every interface call on the proxy lands here. It runs initialization, swaps any
        /// sensitive argument in the args array for its encrypted form, then invokes the same
        /// method on the target by reflection. MethodInfo.Invoke wraps exceptions from the target
        /// in TargetInvocationException, so callers of the proxy see that wrapper rather than the
        /// original RpcException.
        /// </summary>
        protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args)
        {
            // Initialize before every call
            initialize();
            // Encrypt sensitive args if needed (example for SendMFADatatoServer and SaveEnrollmentSettings)
            if (args != null)
            {
                // Matching is by method name only, so every overload with this name is treated
                // alike; the length check keeps the index valid.
                if (targetMethod.Name == "SendMFADatatoServer" && args.Length > 0)
                {
                    args[0] = VPNCommon.ProtectionHelper.EncryptString(key, (string)args[0]);
                }
                else if (targetMethod.Name == "SaveEnrollmentSettings" && args.Length > 4)
                {
                    // Index 4 is the fifth parameter, settings; server URL, group, email and
                    // device ID are passed through unencrypted.
                    args[4] = VPNCommon.ProtectionHelper.EncryptString(key, (string)args[4]);
                }
            }
            // The modified args array is what the target receives, so the encrypted values replace
            // the caller's plain text for this call.
            return targetMethod.Invoke(ipcController, args);
        }
    }
}
