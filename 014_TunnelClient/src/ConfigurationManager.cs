/*
 * Init must run first: it opens both stores, makes the key, loads Configuration from the registry,
 * starts a one-second registry poll and starts an enrollment waiter. Fetches come from that
 * waiter, from logon, from the sync timer and from StartConfigFetch, and all go through
 * FetchConfiguration, one at a time under fetchLock. A successful fetch saves the profile to the
 * stores and the registry, reloads Configuration, starts the tunnel and arms the next sync. The
 * poll reloads Configuration whenever any value under the tunnel key changes and lets the tunnel
 * follow TunnelState. Quit sets exit, which fetches and sync scheduling check, then waits out a
 * running fetch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AgentEnrollment.EnrollmentInfo;
using AgentEnrollment.Processor;
using AgentEnrollment.WebApi;
using Microsoft.Win32;
using Newtonsoft.Json;
using TunnelClient.Entity;
using TunnelClient.Storage;
using TunnelClient.Storage.DBHelper;
using VPNCommon;
using Configuration = VPNCommon.Configuration;

namespace TunnelClient
{
    /// <summary>
    /// Loads the tunnel settings from the registry into Configuration and follows their changes,
    /// fetches the device's tunnel profile from the enrollment server (on enrollment, then at the
    /// profile's sync interval), stores it and starts the tunnel with it, and holds the key that
    /// the UI and the service share.
    /// </summary>
    public class ConfigurationManager
    {
        private static readonly Log4Net Logger = Log4Net.GetLogger();
        /// <summary>
        /// Milliseconds, as Timer reads int arguments: the registry is compared once a second.
        /// </summary>
        private const int RegistryPollTime = 1000;
        /// <summary>
        /// The trailing '?' opens the query that FetchConfiguration completes with
        /// Constants.DeviceContextParam.
        /// </summary>
        private const string TunnelConfigurationPath = "tunnel/configuration?";

        /// <summary>
        /// Configuration keys set from the CustomConfiguration of the profile.
        /// </summary>
        private static readonly Dictionary<string, Func<CustomConfiguration, string>> CustomSettings = new Dictionary<string, Func<CustomConfiguration, string>>
        {
            { Configuration.C_VPN_BACKEND_MODE, c => c.VpnMode },
            { Configuration.C_KERNEL_TRACING_FEATURE, c => c.KernelTracingFeature },
            { Configuration.C_TOGGLE_TUNNEL_FEATURE, c => c.ToggleTunnelFeature },
            { Configuration.C_HIDE_ACCESS_PANE, c => c.HideAccessPane },
            { Configuration.C_USE_LITE_DB, c => c.UseLiteDb },
            { Configuration.C_ENABLE_RAPID_DTR, c => c.EnableRapidDtr },
            { Configuration.C_ENABLE_AWCM_SERVICE, c => c.EnableAwcmService },
            { Configuration.C_REMOVE_RSASEPSS_SIGNATURE, c => c.IgnoreRsaePssSignature },
            { Configuration.C_DISABLE_PARSE_SAML_IDP_URL, c => c.DisableParseSamlIdpUrl },
            { Configuration.C_USE_NATIVE_DATAPLANE, c => c.UseNativeDataPlane },
            { Configuration.C_TUNNEL_LOCKDOWN, c => c.TunnelLockdown },
            { Configuration.C_ON_DEMAND, c => c.OnDemand },
            { Configuration.C_DNS_IO_TIMEOUT, c => c.DnsIoTimeOut },
            { Configuration.C_TCP_CONNECT_TIMEOUT, c => c.TcpConnectTimeOut },
            { Configuration.C_DNS_CONFIG_PREFER_INTERNAL, c => c.PreferInternalDNS },
            { Configuration.C_DNS_CONFIG_PREFER_EXTERNAL, c => c.PreferExternalDNS },
            { Configuration.C_DNS_CONFIG_DUMP_CACHE, c => c.DumpDnsCache },
            { Configuration.C_CLEAR_BIND_CACHE, c => c.ClearBindCache },
            { Configuration.C_USE_DNS_CACHE, c => c.UseDnsCache },
            { Configuration.C_NET_INFO_POLL_TIME, c => c.NetworkInfoPollTime },
            { Configuration.C_USE_CACHE_FOR_REAUTH_PACKET, c => c.UseCacheForReauth }
        };

        private readonly TunnelClient tunnelClient;
        /// <summary>
        /// Held through all of FetchConfiguration so fetches never overlap; Quit takes it only to
        /// wait.
        /// </summary>
        private readonly object fetchLock = new object();
        private readonly object registryLock = new object();
        private volatile TUNNEL_CONFIG_STATE configState = TUNNEL_CONFIG_STATE.VPN_CONFIG_NOT_INITIALIZED;
        private volatile bool exit;
        /// <summary>
        /// Base64 of 32 random bytes: 44 characters, the last a '=' pad.
        /// </summary>
        private string key;
        private string registrySnapshot;
        private Timer registryTimer;
        private Timer syncTimer;
        private CancellationTokenSource enrollmentWait;

        public ConfigurationManager(TunnelClient tunnelClient)
        {
            this.tunnelClient = tunnelClient;
        }

        public void Init()
        {
            Logger.InfoLog("ConfigurationManager:: Init");
            // Both stores open before anything reads them; SaveProfile writes to both.
            DatabaseHelper.Instance.InitDB();
            LiteDbHelper.Instance.InitDB();
            // The key must exist before OnUserLoggedIn puts it on the UI's command line.
            var random = new byte[32];
            using (var generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(random);
            }
            key = Convert.ToBase64String(random);
            HandleSessionChangeEvent();
            // Passing true skips OnUserLoggedIn's own fetch; the first fetch comes from
            // RestartEnrollmentThread at the end of Init.
            if (Util.IsInteractiveUserLoggedIn())
            {
                // The user in session at start gets the UI with this run's key, as at logon.
                OnUserLoggedIn(true);
            }
            // Taken before the first load, so the first poll reloads only if a value changed
            // since.
            registrySnapshot = ReadRegistrySnapshot();
            UpdateConfigurationFromRegistryOnRegistryChanged(false);
            registryTimer = new Timer(_ => OnRegistryPoll(), null, RegistryPollTime, RegistryPollTime);
            RestartEnrollmentThread();
        }

        /// <summary>
        /// The key of this service run, made by Init: the UI gets it on its command line and
        /// encrypts what it hands to the service with it.
        /// </summary>
        public string GetKey()
        {
            return key;
        }

        public TUNNEL_CONFIG_STATE GetConfigState()
        {
            return configState;
        }

        public bool GetExitStatus()
        {
            return exit;
        }

        /// <summary>
        /// Fetches the profile on a thread of its own, after the fetch that is running, if any.
        /// </summary>
        public void StartConfigFetch()
        {
            // Set before the task so GetConfigState shows the fetch at once; FetchConfiguration
            // resets it to VPN_CONFIG_NOT_INITIALIZED when the device is not enrolled or exit is
            // set.
            configState = TUNNEL_CONFIG_STATE.VPN_CONFIG_START_CONFIG_FETCH;
            Task.Run(() => FetchConfiguration());
        }

        /// <summary>
        /// Fetches again when the stored sync interval (minutes) has passed since the last sync.
        /// </summary>
        public void ScheduleSyncTimer()
        {
            IStorage databaseHelper = DatabaseHelper.Instance;
            var deviceUdid = databaseHelper.GetSimpleEnrollmentEntity()?.deviceUdid;
            // Returning early keeps any timer already armed; an interval that is not a positive
            // number, such as "0", arms nothing.
            if (exit || deviceUdid == null || !double.TryParse(databaseHelper.GetSyncInterval(deviceUdid), out double minutes) || minutes <= 0)
            {
                return;
            }
            // Example: last sync 10:00, interval "30", now 10:20 gives 10 minutes; at 10:45 it
            // gives minus 15. SaveProfile records the sync time with DateTime.Now, so both sides
            // are local time.
            var due = databaseHelper.GetLastSyncTime(deviceUdid).AddMinutes(minutes) - DateTime.Now;
            Logger.DebugLog("ConfigurationManager:: next sync in {0}", due);
            syncTimer?.Dispose();
            // Timer rejects a negative due time other than infinite, so an overdue sync is clamped
            // to zero and fires at once; the infinite period makes it one-shot, re-armed by the
            // next successful fetch.
            syncTimer = new Timer(_ => StartConfigFetch(), null, due > TimeSpan.Zero ? due : TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }

        public void SoftRestartClient()
        {
            // DoReconnectTunnel clears the remembered server, so StartClient reconnects even to
            // the same gateway.
            tunnelClient.DoReconnectTunnel();
        }

        /// <summary>
        /// Whether a user is logged in to an interactive session.
        /// </summary>
        public void HandleSessionChangeEvent()
        {
            var userToken = IntPtr.Zero;
            var loggedIn = new ImpersonationHelper().GetCurrentUserToken(ref userToken);
            Win32ApiHelper.CloseHandle(userToken);
            Configuration.GetInstance()[Configuration.C_INTERACTIVE_USER] = loggedIn ? Constants.TUNNEL_BOOL_TRUE : Constants.TUNNEL_BOOL_FALSE;
        }

        /// <summary>
        /// Loads LogLevel, TunnelState, the sync URL and the profile's TunnelConfiguration and
        /// CustomConfiguration from the registry into Configuration; with applyToTunnel the tunnel
        /// follows a change of TunnelState.
        /// </summary>
        public void UpdateConfigurationFromRegistryOnRegistryChanged(bool applyToTunnel)
        {
            var config = Configuration.GetInstance();
            config[Configuration.C_LOG_LEVEL] = Convert.ToString(Util.FetchConfigurationFromDeviceProfileRegistry(Constants.REG_LOGLEVEL, config[Configuration.C_LOG_LEVEL], typeof(int), false));
            Logger.LogLevel = (LOG_LEVEL)int.Parse(config[Configuration.C_LOG_LEVEL]);
            // Convert.ToString of a bool gives "True" or "False"; it is lowered here to "true" or
            // "false".
            config[Configuration.C_TUNNEL_STATE] = Convert.ToString(Util.FetchConfigurationFromDeviceProfileRegistry(Constants.REG_TUNNELSTATE, true, typeof(bool), false)).ToLower();
            config[Configuration.C_TUNNEL_DEVICE_SYNC_URL] = Convert.ToString(Util.FetchConfigurationFromDeviceProfileRegistry(Constants.REG_TUNNELCONFIGSYNCURL, string.Empty, typeof(string), false));

            // Read as the lines of a multi-string value, the form WriteProfileXml writes.
            var tunnelConfiguration = Util.DeserializeXmlFromRegistry<TunnelConfiguration>(Constants.REGISTRY_LOCATION, Constants.REG_TUNNELCONGIFURATION, null, typeof(string[]), false, false);
            config[Configuration.C_TUNNELCONFIG_FRIENDLY_NAME] = tunnelConfiguration?.ConnectionName ?? string.Empty;
            // The last colon splits host from port: "host:443" gives address "host" and port
            // "443"; -1 means no profile or no colon.
            var separator = tunnelConfiguration?.Server.LastIndexOf(':') ?? -1;
            if (separator < 0)
            {
                // Port 0 makes StartClient return false; the address, device id and other keys
                // keep their earlier values.
                config[Configuration.C_PORT] = "0";
            }
            else
            {
                config[Configuration.C_TUNNEL_SERVER_ADDRESS] = tunnelConfiguration.Server.Substring(0, separator);
                config[Configuration.C_PORT] = tunnelConfiguration.Server.Substring(separator + 1);
                config[Configuration.C_DEVICE_ID] = tunnelConfiguration.DeviceUid;
                config[Configuration.C_USER_PROFILE_ENABLED] = tunnelConfiguration.IsUserProfileEnabled;
                config[Configuration.C_APPLICATION_INTEGRITRY_CHECK_ENABLED] = tunnelConfiguration.ApplicationIntegrityCheckEnabled;
            }

            var customConfiguration = Util.DeserializeXmlFromRegistry<CustomConfiguration>(Constants.REGISTRY_LOCATION, Constants.REG_CUSTOMCONGIFURATION, null, typeof(string[]), false, false);
            if (customConfiguration != null)
            {
                // Only settings the profile carries overwrite Configuration; a null one keeps the
                // current value.
                foreach (var setting in CustomSettings.Where(s => s.Value(customConfiguration) != null))
                {
                    config[setting.Key] = setting.Value(customConfiguration);
                }
            }
            // On only when the value matches Constants.TUNNEL_BOOL_TRUE ignoring case; no custom
            // configuration means off.
            tunnelClient.EnableDesktopNotification = string.Equals(customConfiguration?.EnableDesktopNotification, Constants.TUNNEL_BOOL_TRUE, StringComparison.OrdinalIgnoreCase);

            // In this class only the registry poll passes true; the fetch passes false and starts
            // the tunnel itself right after.
            if (applyToTunnel)
            {
                tunnelClient.ApplyTunnelState();
            }
        }

        /// <summary>
        /// Fetches the profile once the device is enrolled, waiting for the enrollment if need be.
        /// </summary>
        public void RestartEnrollmentThread()
        {
            // Cancelling the old token ends the older waiter if it is still in its delay.
            enrollmentWait?.Cancel();
            enrollmentWait = new CancellationTokenSource();
            var cancel = enrollmentWait.Token;
            Task.Run(async () =>
            {
                while (!Util.GetEnrollmentStatus())
                {
                    // Cancellation makes Task.Delay throw TaskCanceledException, ending the waiter
                    // without a fetch.
                    await Task.Delay(TimeSpan.FromSeconds(Constants.DEFAULT_ENROLLMENT_THREAD_POLLTIME), cancel);
                }
                FetchConfiguration();
            }, cancel);
        }

        /// <summary>
        /// A user logged in: the UI is started in the user's session with the key as its one
        /// argument, and the profile is fetched when the tunnel had none to reconnect to.
        /// </summary>
        public void OnUserLoggedIn(bool tunnelReconnected)
        {
            Configuration.GetInstance()[Configuration.C_INTERACTIVE_USER] = Constants.TUNNEL_BOOL_TRUE;
            var userToken = IntPtr.Zero;
            if (new ImpersonationHelper().GetCurrentUserToken(ref userToken))
            {
                var uiPath = Constants.TUNNELUI_PATH;
                var pi = new ProcessInfo { PInfo = new Util.PROCESS_INFORMATION() };
                // The command line is the quoted path, a space and the key; base64 has no spaces,
                // so the key is one argument. A failed start is only logged, and the fetch below
                // still runs.
                if (ClientRunTimeAdapter.StartInteractiveProcess(userToken, uiPath, "\"" + uiPath + "\" " + key, ref pi) != ClientRunTimeAdapter.TRUE)
                {
                    Logger.ErrorLog("ConfigurationManager:: the UI {0} did not start", uiPath);
                }
                Win32ApiHelper.CloseHandle(userToken);
            }
            if (!tunnelReconnected)
            {
                StartConfigFetch();
            }
        }

        public void OnUserLogOff(bool stopTunnel)
        {
            Configuration.GetInstance()[Configuration.C_INTERACTIVE_USER] = Constants.TUNNEL_BOOL_FALSE;
            if (stopTunnel)
            {
                tunnelClient.StopClient(false, false);
            }
        }

        /// <summary>
        /// Stops the timers and the wait for the enrollment, and waits for a running fetch to end.
        /// </summary>
        public void Quit()
        {
            // Set first so a fetch not yet holding fetchLock returns at once and no new sync timer
            // is armed.
            exit = true;
            enrollmentWait?.Cancel();
            registryTimer?.Dispose();
            // Empty: entering only blocks until a running FetchConfiguration lets go.
            lock (fetchLock)
            {
            }
            // Disposed after the wait, since a fetch that checked exit before it was set can still
            // arm a timer.
            syncTimer?.Dispose();
        }

        private void FetchConfiguration()
        {
            // Blocks until any other fetch ends; the finally block releases it on every path,
            // early returns included.
            Monitor.Enter(fetchLock);
            try
            {
                // Checked inside the lock, so a fetch queued behind another still stops after
                // Quit.
                if (exit || !Util.GetEnrollmentStatus())
                {
                    configState = TUNNEL_CONFIG_STATE.VPN_CONFIG_NOT_INITIALIZED;
                    return;
                }
                var enrollment = DatabaseHelper.Instance.GetSimpleEnrollmentEntity();
                var endpoint = EnrollmentProcessor.GetUri(enrollment.serverUrl, TunnelConfigurationPath + Constants.DeviceContextParam).AbsoluteUri;
                configState = TUNNEL_CONFIG_STATE.VPN_CONFIG_START_CONFIG_FETCH;
                Logger.InfoLog("ConfigurationManager:: fetching the tunnel profile from {0}", endpoint);
                // .Result blocks until the response arrives; a failure surfaces as an
                // AggregateException, caught below while the state is still START_CONFIG_FETCH, so
                // it maps to VPN_FETCH_DTR_CONFIG_FAILED.
                var response = WebCallWrapper.WebCall.GetDataAsync(new WebCallRequest(new Uri(endpoint), enrollment.enrollmentEntity.AWHMACKey, true, EnrollmentInfoProvider.Instance.GetBundleId(), enrollment.deviceUdid)).Result;
                if (!response.IsSuccessStatusCode)
                {
                    Logger.ErrorLog("ConfigurationManager:: the server answered {0}", response.StatusCode);
                    configState = TUNNEL_CONFIG_STATE.VPN_FETCH_DTR_CONFIG_FAILED;
                    return;
                }

                // From here an exception maps to VPN_CONFIG_FAILED: JSON that fails to parse fails
                // the configuration, not the fetch.
                configState = TUNNEL_CONFIG_STATE.VPN_CONFIG_IN_PROGRESS;
                var payload = JsonConvert.DeserializeObject<TunnelPaylodRoot>(response.ResponseContent);
                TunnelEntityUtil.UpdateEntityFromMeta(payload);
                // On false the profile status stays unset and the tunnel is not started.
                if (!SaveProfile(payload, response.ResponseContent, enrollment.deviceUdid, endpoint))
                {
                    configState = TUNNEL_CONFIG_STATE.VPN_CONFIG_FAILED;
                    return;
                }
                Util.SetProfileStatus(true);
                configState = TUNNEL_CONFIG_STATE.VPN_CONFIG_SUCCESS_ALL;
                // Reloads Configuration from the values SaveProfile just wrote, so StartClient
                // sees the new server and port; where those values differ from before, the poll
                // also sees them and reloads once more with applyToTunnel true.
                UpdateConfigurationFromRegistryOnRegistryChanged(false);
                // A tunnel that is up or connecting to the same host and port is left as it is.
                tunnelClient.StartClient();
                ScheduleSyncTimer();
            }
            catch (Exception e)
            {
                Logger.LogException(e, "ConfigurationManager:: FetchConfiguration");
                configState = configState == TUNNEL_CONFIG_STATE.VPN_CONFIG_START_CONFIG_FETCH ? TUNNEL_CONFIG_STATE.VPN_FETCH_DTR_CONFIG_FAILED : TUNNEL_CONFIG_STATE.VPN_CONFIG_FAILED;
            }
            finally
            {
                // When Util.GetConfigState yields VPN_CONFIG_FAILED and the tunnel is down, the
                // fetch failure becomes its disconnect reason; a live or connecting tunnel is
                // untouched.
                if (Util.GetConfigState(configState) == TUNNEL_CONFIG_STATE.VPN_CONFIG_FAILED && tunnelClient.VpnState == VPN_STATE.VPN_DISCONNECTED)
                {
                    tunnelClient.VpnDisconnectedReason = VPN_DISCONNECTED_REASON.VPN_CONFIG_FETCH_FAILED;
                }
                Monitor.Exit(fetchLock);
            }
        }

        /// <summary>
        /// Replaces the stored pieces of the profile in both stores and writes its XML profile to
        /// the registry values that the UI and the validators read.
        /// </summary>
        private static bool SaveProfile(TunnelPaylodRoot payload, string json, string deviceUdid, string endpoint)
        {
            IStorage databaseHelper = DatabaseHelper.Instance;
            var liteDbHelper = LiteDbHelper.Instance;
            // This device's old rows go first, so none of the old profile remains beside the new
            // one.
            databaseHelper.DeleteGatewayDetailsByDeviceUdid(deviceUdid);
            databaseHelper.DeleteDeviceTrafficRuleSet(deviceUdid);
            databaseHelper.DeleteConfigurationEntity(deviceUdid);
            var profileUuid = payload.configuration.uuid;
            // Built before the saves, since the JSON save needs its server address.
            var profile = JsonToXMLProfileAdapter.GetProfileXMLFromTunnelPayload(payload, deviceUdid);
            // || stops at the first failing save, so later saves and the registry writes are
            // skipped and false is returned.
            if (!databaseHelper.SaveGatewayEntity(payload.gateway, deviceUdid) ||
                !databaseHelper.SaveDeviceTrafficRuleSet(payload.device_traffic_rule_set, deviceUdid) ||
                !databaseHelper.SaveConfigurationEntity(payload.configuration, deviceUdid) ||
                !databaseHelper.SaveLastSyncTime(DateTime.Now, deviceUdid) ||
                !liteDbHelper.SaveActiveProfile(profileUuid, false, deviceUdid) ||
                !liteDbHelper.SaveTunnelConfigurationJson(json, deviceUdid, payload.configuration.uuid, payload.configuration.og_uuid, false,
                    payload.device_traffic_rule_set.tunnel_mode, payload.configuration.name, profile.TunnelConfiguration.Server, profileUuid, payload.configuration.user_profile) ||
                !liteDbHelper.SaveProfileEndpointDetails(profileUuid, payload.configuration.name, endpoint, true) ||
                !liteDbHelper.SaveSyncTime(DateTime.Now.ToString(), deviceUdid))
            {
                return false;
            }
            // Reached only when every save succeeded; a null section deletes its value.
            WriteProfileXml(Constants.REG_TUNNELCONGIFURATION, profile.TunnelConfiguration);
            WriteProfileXml(Constants.REG_DEVICETRAFFICRULES, profile.TrafficRules);
            WriteProfileXml(Constants.REG_CUSTOMCONGIFURATION, profile.CustomConfiguration);
            return Util.UpdateRegistryKeyStringValue(Constants.REGISTRY_LOCATION, Constants.REG_TUNNELCONFIGSYNCURL, endpoint);
        }

        /// <summary>
        /// The XML goes in as the lines of a multi-string value; a section the profile lacks is
        /// removed.
        /// </summary>
        private static void WriteProfileXml<T>(string valueName, T section)
        {
            // Shared with ReadRegistrySnapshot, so the poll never reads a value while it is being
            // written.
            lock (Util.RegistryLock)
            using (var registryKey = Registry.LocalMachine.CreateSubKey(Constants.REGISTRY_LOCATION))
            {
                if (section == null)
                {
                    registryKey.DeleteValue(valueName, false);
                    return;
                }
                using (var writer = new StringWriter())
                {
                    // Serialized as the declared type T; XmlSerializer indents, spreading the text
                    // over several lines.
                    new XmlSerializer(typeof(T)).Serialize(writer, section);
                    // Split on Environment.NewLine, the break StringWriter writes by default,
                    // giving one string per line.
                    registryKey.SetValue(valueName, writer.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None), RegistryValueKind.MultiString);
                }
            }
        }

        /// <summary>
        /// The values under the tunnel's key, to tell when one changes (Windows would signal it).
        /// </summary>
        private static string ReadRegistrySnapshot()
        {
            lock (Util.RegistryLock)
            using (var registryKey = Registry.LocalMachine.OpenSubKey(Constants.REGISTRY_LOCATION))
            {
                // No key gives an empty snapshot, so the key appearing later counts as a change.
                return registryKey == null ? string.Empty : string.Join("\n", registryKey.GetValueNames().Select(name =>
                {
                    var value = registryKey.GetValue(name);
                    // Each value becomes a name=value line, with multi-string lines joined by
                    // newlines; a value named A holding 2 gives A=2.
                    return name + "=" + (value is string[] lines ? string.Join("\n", lines) : Convert.ToString(value));
                }));
            }
        }

        private void OnRegistryPoll()
        {
            // TryEnter with no timeout fails at once while the previous tick still runs, and this
            // tick is skipped.
            if (!Monitor.TryEnter(registryLock))
            {
                return;
            }
            try
            {
                var snapshot = ReadRegistrySnapshot();
                if (snapshot != registrySnapshot)
                {
                    // Stored before the reload, so a reload that throws is not repeated every
                    // second, only at the next change.
                    registrySnapshot = snapshot;
                    UpdateConfigurationFromRegistryOnRegistryChanged(true);
                }
            }
            catch (Exception e)
            {
                // Caught because an exception left unhandled on a timer thread ends the process.
                Logger.LogException(e, "ConfigurationManager:: OnRegistryPoll");
            }
            finally
            {
                Monitor.Exit(registryLock);
            }
        }
    }
}
