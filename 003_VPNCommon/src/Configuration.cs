/*
 * Holds the process-wide tunnel client settings as one lazily created instance, mapping string
 * keys to string values in a concurrent dictionary. Creating the instance runs Reset, which gives
 * each seeded key a default; a few defaults are read from the machine, such as its name, local
 * IPv4 and IPv6 addresses, configuration mode and an IPv6 registry value. Callers read and write
 * values through the string indexer. The typed helpers turn selected values into booleans by
 * comparing them case-insensitively with "true", "STC", "MDM" or "tun". DumpConfiguration logs
 * every pair, while TunnelSyncUrlPresent consults the registry instead of the table.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

namespace VPNCommon
{
    public class Configuration
    {
        #region configuration keys
        /// <summary>
        /// These are the key names used with the indexer. A key that Reset does not seed, such as
        /// tunnel_config_friendly_name, multi_auth_mode or kernel_trace_file_size, has no entry
        /// until something assigns it, and reading it first throws.
        /// </summary>
        public const string C_TUNNEL_SERVER_ADDRESS = "tunnel_server_address";
        public const string C_PORT = "port";
        public const string C_DEVICE_ID = "device_id";
        public const string C_TUNNELCONFIG_FRIENDLY_NAME = "tunnel_config_friendly_name";
        public const string C_DEVICE_NAME = "device_name";
        public const string C_DEVICE_IP = "device_ip";
        public const string C_DEVICE_IP6 = "device_ip6";
        public const string C_DEVICE_SRC_PORT = "device_src_port";

        public const string C_ON_DEMAND = "on_demand";
        public const string DEFAULT_ON_DEMAND = "1";
        public const string C_PROTOCOL_VERSION = "protocol_version";
        public const string C_TUNNEL_STATE = "tunnel_state";
        public const string C_TUNNEL_LOCKDOWN = "tunnel_lockdown";
        public const string C_FRAGMENT_SIZE = "fragment_size";

        public const string C_LOG_LEVEL = "log_level";
        public const string DEFAULT_LOG_LEVEL = "0";
        /// <summary>
        /// The DEFAULT_ paths are built once, when the type is initialized, from the common
        /// application data folder. Reset stores the WS1_ variants under log_file and ui_log_file,
        /// not these.
        /// </summary>
        public static readonly string DEFAULT_LOG_FILE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/EvteTo/EvteTo Tunnel/TunnelService/win_tunnel.log";
        public static readonly string DEFAULT_TUNNELUI_LOG_FILE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/EvteTo/EvteTo Tunnel/TunnelUI/win_tunnelui.log";
        public static readonly string WS1_DEFAULT_LOG_FILE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/EvviNo Tunnel/TunnelService/win_tunnel.log";
        public static readonly string WS1_DEFAULT_TUNNELUI_LOG_FILE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/EvviNo Tunnel/TunnelUI/win_tunnelui.log";
        public const string C_LOG_FILE = "log_file";
        public const string C_UI_LOG_FILE = "ui_log_file";

        public const string C_LOG_FILE_SIZE = "log_file_size";
        public const string DEFAULT_LOG_FILE_SIZE = "20";
        public const string DEAFULT_KERNEL_TRACE_FILE_SIZE = "100";

        public const string C_LOG_FILE_APPEND = "log_file_append";
        public const string DEFAULT_LOG_FILE_APPEND = "True";

        public const string C_LOG_FILE_BACKUP_COUNT = "log_file_backup_count";
        public const string DEFAULT_LOG_FILE_BACKUP_COUNT = "3";

        // Kernel tracing feature
        public const string C_KERNEL_TRACING_FEATURE = "kernel_tracing_feature";
        public const string C_KERNEL_TRACE_FILE_SIZE = "kernel_trace_file_size";

        public const string C_TOGGLE_TUNNEL_FEATURE = "toggle_tunnel_feature";
        public const string C_HIDE_ACCESS_PANE = "hide_access_pane";

        public const string C_TCP_CONNECT_TIMEOUT = "tcp_connect_timeout";
        public const string DEFAULT_TCP_CONNECT_TIMEOUT = "5";

        public const string C_DNS_IO_TIMEOUT = "dns_io_timeout";
        /// <summary>
        /// Unlike most defaults here, these are ints. Reset stores the default as its decimal text,
        /// "1000".
        /// </summary>
        public const int DEFAULT_DNS_IO_TIMEOUT = 1000;
        public const int DNS_IO_TIMEOUT_MAX = 2000;

        public const string C_ENABLE_USER_PROFILE = "enable_user_profile";
        public const string C_ENABLE_RAPID_DTR = "enable_rapid_dtr";
        public const string C_ENABLE_AWCM_SERVICE = "enable_awcm_service";
        public const string C_USE_LITE_DB = "use_lite_db";
        public const string C_VPN_BACKEND_MODE = "vpn_backend_mode";
        public const string C_REMOVE_RSASEPSS_SIGNATURE = "remove_rsasepss_signature";
        public const string C_DISABLE_PARSE_SAML_IDP_URL = "disable_parse_saml_idp_url";
        public const string C_APPLICATION_INTEGRITRY_CHECK_ENABLED = "application_integrity_check_enabled";
        public const string C_CLEAR_BIND_CACHE = "clear_bind_cache";
        public const string C_USE_DNS_CACHE = "use_dns_cache";
        public const string C_USE_CACHE_FOR_REAUTH_PACKET = "use_cache_for_reauth_packet";
        public const string C_USE_NATIVE_DATAPLANE = "use_native_dataplane";

        public const string C_USER_PROFILE_ENABLED = "user_profile_enabled";
        public const string C_USE_INTERNAL_DNS_FOR_DOMAINS = "use_internal_dns_for_domains";
        // Statistics Enabled
        public const string C_ENABLE_STATISTICS = "enable_statistics";
        // Network Info polling time
        public const string C_NET_INFO_POLL_TIME = "net_info_poll_time";
        public const string DEFAULT_NETINFO_POLL_TIME = "5";
        // DNS Configuration
        public const string C_DNS_CONFIG_PREFER_INTERNAL = "dns_preference_internal";
        public const string C_DNS_CONFIG_PREFER_EXTERNAL = "dns_preference_external";
        public const string C_DNS_CONFIG_DUMP_CACHE = "dns_dump_cache";

        // dns timeout in seconds
        public const string C_DNS_TIMEOUT = "dns_timeout";
        public const string C_DNS_SEARCH_DOMAIN_1 = "dns_search_domain_1";
        public const string C_DNS_SEARCH_DOMAIN_2 = "dns_search_domain_2";
        public const string C_DNS_SEARCH_DOMAIN_3 = "dns_search_domain_3";
        public const string C_DNS_SEARCH_DOMAIN_4 = "dns_search_domain_4";

        // dns server address
        public const string C_DNS_SERVER_ADDRESS_1 = "dns_server_address_1";
        public const string C_DNS_SERVER_ADDRESS_2 = "dns_server_address_2";
        public const string C_DNS_SERVER_ADDRESS_3 = "dns_server_address_3";
        public const string C_DNS_SERVER_ADDRESS_4 = "dns_server_address_4";

        public const string C_IPV6_DNS_SERVER_ADDRESS_1 = "dns_server_address_ipv6_1";
        public const string C_IPV6_DNS_SERVER_ADDRESS_2 = "dns_server_address_ipv6_2";
        public const string C_IPV6_DNS_SERVER_ADDRESS_3 = "dns_server_address_ipv6_3";
        public const string C_IPV6_DNS_SERVER_ADDRESS_4 = "dns_server_address_ipv6_4";

        public const string C_MAX_PACKET_SIZE = "max_packet_size";
        /// <summary>
        /// Private defaults reach callers only through Reset, so their effect is visible only by
        /// reading the table after construction or after a Reset call.
        /// </summary>
        private const string DEFAULT_TUNNEL_SERVER_ADDRESS = "localhost";
        private const string DEFAULT_PORT = "0";
        private const string DEFAULT_DEVICE_ID = "";
        private const string DEFAULT_DEVICE_IP = "127.0.0.1";
        private const string DEFAULT_DEVICE_IP6 = "::1";
        private const string DEFAULT_DEVICE_SRC_PORT = "0";
        private const string DEFAULT_PROTOCOL_VERSION = "1.5";
        private const string DEFAULT_FRAGMENT_SIZE = "1350";

        public const string C_SOCKS5_ONLY = "socks5_only";
        private const string DEFAULT_SOCKS5_ONLY = "1";

        public const string C_MULTI_AUTH_MODE = "multi_auth_mode";
        private const string DEFAULT_DNS_TIMEOUT = "10";
        public const string C_SSL_TIMEOUT = "ssl_timeout";
        private const string DEFAULT_SSL_TIMEOUT = "15";

        public const string C_CONFIG_MODE = "config_mode";
        public const string C_INTERACTIVE_USER = "interactive_user_logged_in";

        public const string C_TUNNEL_DEVICE_SYNC_URL = "tunnel_device_sync_url";
        public const string C_TUNNEL_USER_SYNC_URL = "tunnel_user_sync_url";
        public const string C_SYSTEM_NETWORK_MODE = "system_network_mode";
        public const string C_TCP_V6_STACK_DISABLED_COMPONENT = "ipv6_disabled_component";

        public const string DEFAULT_SAML_CONFIG_PORT = "0";
        #endregion

        /// <summary>
        /// Lazy&lt;T&gt; built from a factory is thread-safe by default, so concurrent first calls
        /// to GetInstance still create a single Configuration, and Reset runs once during that
        /// creation.
        /// </summary>
        private static readonly Lazy<Configuration> Config = new Lazy<Configuration>(() => { return new Configuration(); });
        /// <summary>
        /// This is the backing store for every setting. Single reads and writes need no extra
        /// locking, but a Reset running beside other writers interleaves with them key by key.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> table = new ConcurrentDictionary<string, string>();
		private Dictionary<string,string> activeConfigByProfileType = new Dictionary<string, string>();
		private Dictionary<string,string> activeProfileByProfileType = new Dictionary<string, string>();
        private Dictionary<string,ProfileDetails> profileDetailsByProfileUuid = new Dictionary<string, ProfileDetails>();

        /// <summary>
        /// The constructor is private, so the only instance comes from GetInstance, and the
        /// defaults are in place before the Lazy hands the instance out.
        /// </summary>
        private Configuration()
        {
            Reset();
        }

        /// <summary>
        /// Get throws KeyNotFoundException for a key that neither Reset nor a caller has set. Set
        /// adds or overwrites the value with no validation.
        /// </summary>
        public string this[string key]
        {
            get => table[key];
            set => table[key] = value;
        }

        public static Configuration GetInstance()
        {
            return Config.Value;
        }

        /// <summary>
        /// Initialize with default values.
        /// </summary>
        public void Reset()
        {
            // Reset overwrites each seeded key but leaves extra keys added by callers in place, so
            // it restores defaults rather than clearing the table.
            table[C_TUNNEL_SERVER_ADDRESS] = DEFAULT_TUNNEL_SERVER_ADDRESS;
            table[C_PORT] = DEFAULT_PORT;
            table[C_DEVICE_ID] = DEFAULT_DEVICE_ID;
            table[C_DEVICE_NAME] = Environment.MachineName;

            var deviceIp = Util.GetLocalIP();
            table[C_DEVICE_IP] = string.IsNullOrWhiteSpace(deviceIp)? DEFAULT_DEVICE_IP : deviceIp;

            var deviceIp6 = Util.GetLocalIPv6();
            table[C_DEVICE_IP6] = string.IsNullOrWhiteSpace(deviceIp6)? DEFAULT_DEVICE_IP6 : deviceIp6;

            table[C_DEVICE_SRC_PORT] = DEFAULT_DEVICE_SRC_PORT;

            table[C_ON_DEMAND] = DEFAULT_ON_DEMAND;
            table[C_PROTOCOL_VERSION] = DEFAULT_PROTOCOL_VERSION;

            table[C_LOG_LEVEL] = DEFAULT_LOG_LEVEL;
            // The log file keys take the WS1_ paths, not the DEFAULT_ paths declared above.
            table[C_LOG_FILE] = WS1_DEFAULT_LOG_FILE;
            table[C_UI_LOG_FILE] = WS1_DEFAULT_TUNNELUI_LOG_FILE;
            table[C_LOG_FILE_SIZE] = DEFAULT_LOG_FILE_SIZE;
            table[C_LOG_FILE_APPEND] = DEFAULT_LOG_FILE_APPEND;
            table[C_LOG_FILE_BACKUP_COUNT] = DEFAULT_LOG_FILE_BACKUP_COUNT;

            table[C_SOCKS5_ONLY] = DEFAULT_SOCKS5_ONLY;

            table[C_DNS_TIMEOUT] = DEFAULT_DNS_TIMEOUT;
            table[C_DNS_SERVER_ADDRESS_1] = string.Empty;
            table[C_DNS_SERVER_ADDRESS_2] = string.Empty;
            table[C_DNS_SERVER_ADDRESS_3] = string.Empty;
            table[C_DNS_SERVER_ADDRESS_4] = string.Empty;
            table[C_IPV6_DNS_SERVER_ADDRESS_1] = string.Empty;
            table[C_IPV6_DNS_SERVER_ADDRESS_2] = string.Empty;
            table[C_IPV6_DNS_SERVER_ADDRESS_3] = string.Empty;
            table[C_IPV6_DNS_SERVER_ADDRESS_4] = string.Empty;
            table[C_DNS_SEARCH_DOMAIN_1] = string.Empty;
            table[C_DNS_SEARCH_DOMAIN_2] = string.Empty;
            table[C_DNS_SEARCH_DOMAIN_3] = string.Empty;
            table[C_DNS_SEARCH_DOMAIN_4] = string.Empty;

            table[C_FRAGMENT_SIZE] = DEFAULT_FRAGMENT_SIZE;
            table[C_SSL_TIMEOUT] = DEFAULT_SSL_TIMEOUT;

            table[C_TOGGLE_TUNNEL_FEATURE] = "false";
            table[C_KERNEL_TRACING_FEATURE] = "false";
            table[C_HIDE_ACCESS_PANE] = "false";
            table[C_TUNNEL_STATE] = "true";
            table[C_TUNNEL_LOCKDOWN] = "false";
            table[C_TCP_CONNECT_TIMEOUT] = DEFAULT_TCP_CONNECT_TIMEOUT;
            // This is stored as the decimal text of ushort.MaxValue, which is "65535".
            table[C_MAX_PACKET_SIZE] = Convert.ToString(ushort.MaxValue);
            table[C_ENABLE_USER_PROFILE] = "false"; // As of now we are not promoting this, defaulting this value to false
            table[C_ENABLE_RAPID_DTR] = "true"; // User DTR needs to be enabled by default because of user based tunneling
            table[C_USE_LITE_DB] = "false"; // Rapid DTR is dependent on this. By default it needs to be false
            table[C_ENABLE_AWCM_SERVICE] = "true";
            table[C_REMOVE_RSASEPSS_SIGNATURE] = "true";
            table[C_APPLICATION_INTEGRITRY_CHECK_ENABLED] = "false";
            table[C_DISABLE_PARSE_SAML_IDP_URL] = "false";
            table[C_APPLICATION_INTEGRITRY_CHECK_ENABLED] = "false";

            table[C_DNS_CONFIG_PREFER_INTERNAL] = "false";
            table[C_DNS_CONFIG_PREFER_EXTERNAL] = "false";
            table[C_DNS_CONFIG_DUMP_CACHE] = "false";
            table[C_NET_INFO_POLL_TIME] = DEFAULT_NETINFO_POLL_TIME;
            table[C_CLEAR_BIND_CACHE] = "false";
            table[C_USE_DNS_CACHE] = "true";
            table[C_ENABLE_STATISTICS] = "false";
            // A null or empty mode from Util.GetConfigurationMode falls back to "MDM". IsMdmMode
            // and IsStcMode later compare against this stored value.
            table[C_CONFIG_MODE] = string.IsNullOrEmpty(Util.GetConfigurationMode()) ? "MDM" : Util.GetConfigurationMode();
            table[C_DNS_IO_TIMEOUT] = DEFAULT_DNS_IO_TIMEOUT.ToString();
            // The out value is stored as decimal text; the helper's return value is not checked
            // here.
            Util.GetSystemV6RegistryVal(out uint DisabledComponents);
            table[C_TCP_V6_STACK_DISABLED_COMPONENT] = DisabledComponents.ToString();
            table[C_USE_CACHE_FOR_REAUTH_PACKET] = "true";
            table[C_USE_INTERNAL_DNS_FOR_DOMAINS] = string.Empty;
            // The enum's integer value is stored as text rather than its name, so readers must
            // parse the number back.
            table[C_SYSTEM_NETWORK_MODE] = ((int)SystemNetworkModes.DualStack).ToString();
            table[C_INTERACTIVE_USER] = "false";
            table[C_USE_NATIVE_DATAPLANE] = "true";
            table[C_VPN_BACKEND_MODE] = "tun";
            table[C_TUNNEL_USER_SYNC_URL] = string.Empty;
            table[C_TUNNEL_DEVICE_SYNC_URL] = string.Empty;
            table[C_USER_PROFILE_ENABLED] = "false";
        }

        public void DumpConfiguration()
        {
            var logger = Log4Net.GetLogger();
            // ToList copies the pairs before logging, so writes made during the dump do not affect
            // enumeration. The order of the logged pairs is not defined.
            this.table.ToList().ForEach(x => logger.InfoLog("Configuration: {0} {1}", x.Key, x.Value));
        }

        public string GetDeviceUdid()
        {
            // The registry UDID is preferred, and a null or whitespace value falls back to the
            // device_id setting, which Reset seeds as empty. If the registry read throws, the
            // exception is logged and the initial empty string is returned.
            string udid = string.Empty;
            try
            {
                udid = RegistryHelper.GetDeviceUdidFromRegistry();
                udid = string.IsNullOrWhiteSpace(udid) ? this[Configuration.C_DEVICE_ID] : udid;
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().LogException(ex, "GetDeviceUdid");
            }
            return udid;
        }

        /// <summary>
        /// The comparison ignores case, so "True" and "TRUE" count as enabled, and any other text,
        /// including empty, is false.
        /// </summary>
        public bool GetUserProfileEnabledFlag() =>
            string.Equals(this[C_USER_PROFILE_ENABLED], "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The flag is written as lowercase "true" or "false", which GetUserProfileEnabledFlag
        /// reads back.
        /// </summary>
        public void SetUserProfileEnabledFlag(bool isUserProfile) => this[C_USER_PROFILE_ENABLED] = isUserProfile ? "true" : "false";

        public bool IsStcMode()
        {
            return string.Equals(this[C_CONFIG_MODE], "STC", StringComparison.OrdinalIgnoreCase);
        }

        public bool AwcmServiceEnabled()
        {
            return string.Equals(this[C_ENABLE_AWCM_SERVICE], "true", StringComparison.OrdinalIgnoreCase);
        }

        public bool UseLiteDb()
        {
            // Both conditions must hold. Because && short-circuits, Util.RapidDtrEnabled is only
            // called when use_lite_db is "true".
            return string.Equals(this[C_USE_LITE_DB], "true", StringComparison.OrdinalIgnoreCase) && Util.RapidDtrEnabled();
        }

        public bool IsTunVpnMode()
        {
            // Only "filter", in any case, selects the non-tun backend; "tun", empty text and any
            // other value all return true. For example, "Filter" becomes "filter" and returns
            // false, while "tap" hits default and returns true.
            switch (this[C_VPN_BACKEND_MODE].ToLower())
            {
                case "tun":
                    return true;
                case "filter":
                    return false;
                default:
                    return true;
            }
        }

        public bool IsMdmMode()
        {
            return string.Equals(this[C_CONFIG_MODE], "MDM", StringComparison.OrdinalIgnoreCase);
        }

        public bool TunnelSyncUrlPresent()
        {
            // TunnelConfigurationSyncEndpointUrl is read from the device-profile and user-profile
            // registry locations, not from the tunnel_*_sync_url table keys. A null fetch result
            // stays null through ?., counts as blank, and a non-blank value in either location
            // returns true.
            var deviceProfileRegistryTunnelConfigSyncUrl = Util.FetchConfigurationFromDeviceProfileRegistry("TunnelConfigurationSyncEndpointUrl", string.Empty, typeof(string), false)?.ToString();
            var userProfileRegistryTunnelConfigSyncUrl = Util.FetchConfigurationFromUserProfileRegistry("TunnelConfigurationSyncEndpointUrl", string.Empty, typeof(string), false)?.ToString();
            return !string.IsNullOrWhiteSpace(deviceProfileRegistryTunnelConfigSyncUrl) || !string.IsNullOrWhiteSpace(userProfileRegistryTunnelConfigSyncUrl);
        }
    }
}
