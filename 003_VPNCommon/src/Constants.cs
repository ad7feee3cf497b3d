/*
 * Holds the compile-time constants shared across the tunnel client: buffer and header sizes,
 * service ports, flow timeouts and queue bounds, registry key paths and value names, file and
 * script paths, log level strings, MIME types, Win32 token and wait codes, and string keys for
 * profiles and diagnostics. Every member is a const, so its value is copied into each calling
 * assembly when that assembly is compiled, and a changed value reaches other assemblies only after
 * they are rebuilt. Several groups are built to line up with each other: full paths written as
 * another path plus a suffix, min and max pairs, and the three network-mode numbers that
 * SystemNetworkModes in Enums.cs takes as its values.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace VPNCommon
{
    /// <summary>
    /// Static and made only of constants, so it holds no state and needs no initialization order.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Equal to uint.MaxValue, the Win32 infinite-wait timeout; WAIT_FAILED below has the same
        /// bit pattern but is a wait result, not a timeout argument.
        /// </summary>
        public const uint INFINITE = 0xFFFFFFFF;
        /// <summary>
        /// 65535 is ushort.MaxValue, the largest length a 16-bit unsigned field can hold.
        /// </summary>
        public const int TRANSMIT_BUFFER_SIZE  = 65535;
        public const int  LONG_BUFFER_SIZE     = 1024;
        public const int  MEDIUM_BUFFER_SIZE   = 256;
        public const int  MAX_FRAGMENT_SIZE    = 1350;
        public const int  IRQ_FIRST_REQUEST     = 0;
        public const int  IRQ_CONNECT_RESPONSE  = 1;
        public const int  DUMMY_IOCTLS_COUNT    = 40;
        /// <summary>
        /// Standard assigned port numbers for DNS, Kerberos, LDAP and RDP, so they follow the
        /// network services rather than being tunable.
        /// </summary>
        public const int  DNS_PORT = 53;
        public const int  KERBEROS_PORT = 88;
        public const int  LDAP_PORT = 389;
        public const int  RDP_PORT = 3389;
        public const int FLOW_CONNECT_RETRY_COUNT = 30;
        public const int DNS_FLOW_START_ID = 50001;
        public const int VPN_HEADER_SIZE = 12;
        public const int CONNECT_TIMEOUT = 5;
        public const int BLOCK_DEVICE_MAXIMUM_TRY_TIME = 40;
        /// <summary>
        /// The hex value 0x9800000C is larger than int.MaxValue, so unchecked reinterprets its bits
        /// as a negative int; without unchecked the const would not compile. This is the Winsock
        /// SIO_UDP_CONNRESET control code.
        /// </summary>
        public const int SIO_UDP_CONNRESET = unchecked((int)0x9800000C);
        public const int  DEFAULT_HTTP_PORT          = 80;
        /// <summary>
        /// The timer period is in milliseconds (5 * 1000 = 5000) while the age-out timeouts below
        /// are in seconds, so the 10-second default spans two timer periods.
        /// </summary>
        public const int UDP_FLOW_AGEOUT_TIMER = 5 * 1000; // 5sec
        public const int UDP_FLOW_AGEOUT_DEFAULT_TIMEOUT = 10; // secs
        public const int UDP_FLOW_KERBEROS_LDAP_AGEOUT_DEFAULT_TIMEOUT = 10; //secs
        /// <summary>
        /// The RDP default of 120 seconds equals UDP_FLOW_AGEOUT_TIMEOUT_MAX and stays below its
        /// own ceiling UDP_RDP_FLOW_AGEOUT_TIMEOUT_MAX of 300.
        /// </summary>
        public const int UDP_FLOW_RDP_AGEOUT_DEFAULT_TIMEOUT = 120; // secs
        public const int DNS_IO_DEFAULT_TIMEOUT = 1000; // 1 sec
        /// <summary>
        /// General age-out range is 5 to 120 seconds; the defaults of 10 above fall inside it.
        /// </summary>
        public const int UDP_FLOW_AGEOUT_TIMEOUT_MIN = 5; // 5 sec
        public const int UDP_FLOW_AGEOUT_TIMEOUT_MAX = 120; //2 mins
        public const int UDP_RDP_FLOW_AGEOUT_TIMEOUT_MAX = 300; // 5 mins
        public const int FLOW_QUEUE_QUANTUM_LENGTH = 5;
        /// <summary>
        /// Queue ceilings differ by protocol, 500 for TCP and 1000 for UDP, and both sit above the
        /// shared FLOW_MIN_QUEUE_LENGTH of 100.
        /// </summary>
        public const int TCP_MAX_FLOW_QUEUE_LENGTH = 500;
        public const int FLOW_MIN_QUEUE_LENGTH = 100;
        public const int  UDP_MAX_FLOW_QUEUE_LENGTH = 1000;
        /// <summary>
        /// MAX_TOTAL_READ_SIZE and MIN_TOTAL_READ_SIZE are UInt32, unlike the int limits around
        /// them, so C# promotes a uint mixed with an int in arithmetic to long. Their range is 2000
        /// to 3000.
        /// </summary>
        public const UInt32 MAX_TOTAL_READ_SIZE = 3000;
        // Per flow downstream queue length configuration constant
        public const int DOWNSTREAM_PER_FLOW_QUEUE_MAX_LENGTH = 200;
        /// <summary>
        /// The downstream per-flow range is 100 to 200; its minimum has the same value as
        /// FLOW_MIN_QUEUE_LENGTH but is a separate constant, so changing one leaves the other as it
        /// is.
        /// </summary>
        public const int DOWNSTREAM_PER_FLOW_QUEUE_MIN_LENGTH = 100;
        public const UInt32 MIN_TOTAL_READ_SIZE = 2000;
        /// <summary>
        /// Kept as the string "0" rather than an int, as IS_TUNNEL_SDK is, so any comparison
        /// against it is a string comparison.
        /// </summary>
        public const String ON_DEMAND_DISABLED = "0";

        public const int TOTAL_HEADER_SIZE = 348;
        public const int AW_HEADER_SIZE = 4;
        public const int AUTH_HEADER_LEN = 3;
        public const int CONNECT_HEADER_LEN = 7;

        // Reserved IP address for loopback. Port is communicated through TLS data.
        public const string LoopbackIp = "127.0.0.1";
        /// <summary>
        /// Standard IPv6 loopback and unspecified addresses, the IPv6 counterparts of LoopbackIp
        /// above.
        /// </summary>
        public const string IPv6LoopbackIp = "::1";
        public const string IPv6UnspecifiedIp = "::";

        public const string DEVICE_OS   = "windows";
        public const string IS_TUNNEL_SDK = "0";

        /// <summary>
        /// Lowercase "true" and "false" differ from bool.ToString(), which gives "True" and
        /// "False", so an ordinal comparison between the two would not match.
        /// </summary>
        public const string TUNNEL_BOOL_FALSE = "false";
        public const string TUNNEL_BOOL_TRUE = "true";

        /// <summary>
        /// The three network modes are numbered 1, 2 and 3 with no mode at 0; SystemNetworkModes in
        /// Enums.cs takes these exact values.
        /// </summary>
        public const int SYSTEM_NETWORK_IPV4ONLY    = 1;
        public const int SYSTEM_NETWORK_IPV6ONLY    = 2;
        public const int SYSTEM_NETWORK_DUAL        = 3;

        //--------------------Registry Path --------------------
        public const string OLD_PARENT_REGISTRY_LOCATION     = "SOFTWARE\\EvteTo, Inc.";
        /// <summary>
        /// Registry paths here have no hive prefix, so the caller picks the hive. The OLD_* keys
        /// form their own chain: each extends the one before it by one subkey.
        /// </summary>
        public const string OLD_REGISTRY_LOCATION            = "SOFTWARE\\EvteTo, Inc.\\EvteTo Tunnel";
        public const string OLD_USER_REGISTRY_LOCATION       = "SOFTWARE\\EvteTo, Inc.\\EvteTo Tunnel\\UserProfile";
        /// <summary>
        /// Current chain: REGISTRY_LOCATION is PARENT_REGISTRY_LOCATION plus one subkey, and the
        /// UserProfile and HubCommunication keys are subkeys of REGISTRY_LOCATION.
        /// </summary>
        public const string PARENT_REGISTRY_LOCATION         = "SOFTWARE\\EvviNo Tunnel";
        public const string ACTIVE_WEB_PROBE_REG_LOCATION    = "SYSTEM\\CurrentControlSet\\Services\\NlaSvc\\Parameters\\Internet";
        public const string REGISTRY_LOCATION                = "SOFTWARE\\EvviNo Tunnel\\Tunnel";
        public const string REGISTRY_LOCATION_USER_PROFILE   = "SOFTWARE\\EvviNo Tunnel\\Tunnel\\UserProfile";
        public const string REGISTRY_LOCATION_HUB_COMMUNICATION   = "SOFTWARE\\EvviNo Tunnel\\Tunnel\\HubCommunication";
        /// <summary>
        /// Both are Group Policy shutdown-script keys that end in subkey 0, one in the Scripts tree
        /// and one in the machine State tree.
        /// </summary>
        public const string REGISTRY_SHUTDOWN_SCRIPT_LOCATION = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\Scripts\\Shutdown\\0";
        public const string REGISTRY_MACHINE_SHUTDOWN_SCRIPT_LOCATION = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\State\\Machine\\Scripts\\Shutdown\\0";

        /// <summary>
        /// REGISTRY_DB_KEYS, REGISTRY_LITEDB_KEYS and REGISTRY_CONFIG_MODE are also the last
        /// segments of the *_LOCATION paths below.
        /// </summary>
        public const string REGISTRY_IPV6                   = "ipv6";
        public const string REGISTRY_DB_KEYS                = "DBKey";
        public const string REGISTRY_LITEDB_KEYS            = "LiteDBKey";
        public const string REGISTRY_UPGRADE_KEYS           = "UpgradeOngoing";
        public const string REGISTRY_CONFIG_MODE            = "ConfigMode";


        /// <summary>
        /// Each equals REGISTRY_LOCATION plus a backslash plus one of the names above (DBKey,
        /// LiteDBKey, ConfigMode). Because they are written out in full, changing REGISTRY_LOCATION
        /// does not update them.
        /// </summary>
        public const string REGISTRY_DB_LOCATION            = "SOFTWARE\\EvviNo Tunnel\\Tunnel\\DBKey";
        public const string REGISTRY_LITEDB_LOCATION        = "SOFTWARE\\EvviNo Tunnel\\Tunnel\\LiteDBKey";
        public const string REGISTRY_CONFIGMODE_LOCATION        = "SOFTWARE\\EvviNo Tunnel\\Tunnel\\ConfigMode";

        /// <summary>
        /// A further subkey of REGISTRY_LOCATION; NET_ADAPTER_LIST is a separate value name, not a
        /// part of this path.
        /// </summary>
        public const string NETWORK_ADAPTER_LIST            = "SOFTWARE\\EvviNo Tunnel\\Tunnel\\NetworkAdaptersList";
        public const string CONFIG_MODE                     = "Mode";
        public const string NET_ADAPTER_LIST                = "NetAdapterList";
        public const string PROTECTION_KEY                  = "ProtectionKey";
        public const string HUB_CLIENT_SETTINGS             = "HubClientSettings";
        public const string REG_LOGLEVEL                    = "LogLevel";
        public const string REG_TUNNELSTATE                 = "TunnelState";
        public const string REG_LOGFILE                     = "LogFile";
        public const string REG_UI_LOGFILE                  = "UILogFile";
        public const string REG_LOGAPPEND                   = "LogAppend";
        public const string REG_LOGFILESIZE                 = "LogFileSize";
        public const string REG_KERNEL_TRACEFILESIZE        = "KernelTraceFileSize";
        public const string REG_LOGROLLBACKUP               = "LogRollBackup";
        public const string REG_DEVICETRAFFICRULES          = "DeviceTrafficRules";
        public const string REG_TUNNELCONGIFURATION         = "TunnelConfiguration";
        public const string ENROLLMENTSTATUS                = "ENROLLMENTSTATUS";
        public const string PROFILESTATUS                   = "PROFILESTATUS";
        public const string REG_CUSTOMCONGIFURATION         = "CustomConfiguration";
        /// <summary>
        /// Holds the same string as Endpoint further down; the two are separate constants, so
        /// editing one does not change the other.
        /// </summary>
        public const string REG_TUNNELCONFIGSYNCURL         = "TunnelConfigurationSyncEndpointUrl";
        public const string REG_TUNNELCONFIGSYNCINTERVAL    = "TunnelConfigurationSyncInterval";
        public const string REG_DISCOVERYSERVICEURL         = "DiscoveryServiceUrl";

        //--------------------------- OS Info ---------------------------
        public const string OS_REGISTRY_LOCATION            = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";
        /// <summary>
        /// Unlike the other registry paths, OS_REGISTRY_LOCATION starts with the full
        /// HKEY_LOCAL_MACHINE hive name, the form Microsoft.Win32.Registry.GetValue takes; these
        /// four names are values under it.
        /// </summary>
        public const string OS_OSINFO                       = "ProductName";
        public const string OS_VERSION                      = "ReleaseId";
        public const string OS_BUILD_MAJOR                  = "CurrentBuildNumber";
        public const string OS_BUILD_MINOR                  = "UBR";

        // Enable TCP for Kerberos
        public const string KERBEROS_REGISTRY_LOCATION      = "SYSTEM\\CurrentControlSet\\Control\\Lsa\\Kerberos\\Parameters";
        public const string KERBEROS_ON_TCP                 = "MaxPacketSize";
        public const string IPV6_STACK_REGISTRY_LOCATION    = "SYSTEM\\CurrentControlSet\\Services\\Tcpip6\\Parameters";
        public const string V6_DISABLED_COMPONENTS_KEY      = "DisabledComponents";
        /// <summary>
        /// The DisabledComponents values are kept as decimal strings: "255" sets all eight low bits
        /// (0xFF), "32" sets only bit 0x20, and "0" clears them all.
        /// </summary>
        public const string DISABLE_IPV6_DISABLED_COMPONENTS = "255";
        public const string DEFAULT_IPV6_DISABLED_COMPONENTS = "0";
        public const string IPV6_PREIPV4OVERV6_COMPONENTS   = "32";

        // Lock down mode prohibits machines from resolving dns without using dns server specified
        public const string DNSCLIENT_REGISTRY_LOC          = "SOFTWARE\\Policies\\Microsoft\\Windows NT";
        /// <summary>
        /// The backup key is REGISTRY_LOCATION plus a subkey whose name equals BACKUP_REGISTRY_KEY.
        /// </summary>
        public const string DNSCLIENT_REGISTRY_LOC_BACKUP   = "SOFTWARE\\EvviNo Tunnel\\Tunnel\\Backup";
        public const string DNSCLIENT_REGISTRY_KEY          = "DNSClient";

        //-------------- System File Paths ---------------
        public const string WINDOWS_SYSTEM32        = "C:\\Windows\\System32";
        /// <summary>
        /// Process names carry no ".exe" extension, the form System.Diagnostics.Process.ProcessName
        /// reports.
        /// </summary>
        public const string LSASS_PROCESS           = "lsass";
        public const string SVCHOST_PROCESS         = "svchost";

        public const string HKCU_RUN = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        public const string RUN_ONCE_TUNNELUI = "DNSClient";

        //-------------- Installed Apps Path Names ---------------
        public const string MODERN_APP_INSTALL_REG = @"SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\PackageRepository\Packages";
        /// <summary>
        /// The two uninstall keys differ only by the Wow6432Node segment, the registry view Windows
        /// keeps for 32-bit programs on 64-bit systems.
        /// </summary>
        public const string INTERNAL_32_APP_INSTALL_REG = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string INTERNAL_64_APP_INSTALL_REG = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
      
        //-------------- NRPT Specific Registry --------------
        public const string NRPT_REGISTRY            = "SYSTEM\\CurrentControlSet\\Services\\Dnscache\\Parameters\\DnsPolicyConfig";
        /// <summary>
        /// The HUB_UEM_* keys share HUB_UEM_REGISTRY_KEY as their root; Server, AgentStatus and
        /// Status are value names under them.
        /// </summary>
        public const string HUB_UEM_SERVER_KEY       = @"SOFTWARE\LANVAREN\BEACON\CONSOLE SETTINGS";
        public const string HUB_UEM_SERVER_VALUE     = "Server";
        public const string HUB_UEM_ENROLLMENT_STATUS_KEY        = @"SOFTWARE\LANVAREN\EnrollmentStatus";
        public const string HUB_UEM_REGISTRY_KEY                 = @"SOFTWARE\LANVAREN";
        public const string HUB_UEM_AGENT_STATUS                 = "AgentStatus";
        public const string HUB_UEM_ENROLLMENT_STATUS_VALUE      = "Status";
        public const string NRPT_COMMENT             = "Comment";
        public const string NRPT_CONFIG_OPTIONS      = "ConfigOptions"; // Value - 8
        public const string DISPLAY_NAME             = "DisplayName";
        public const string NRPT_DNSSEC_1            = "DNSSECQueryIPSECEncryption";
        public const string NRPT_DNSSEC_2            = "DNSSECQueryIPSECRequired";
        public const string NRPT_DNSSEC_3            = "DNSSECValidationRequired";
        public const string NRPT_DNS_SERVERS         = "GenericDNSServers"; // Cannot be empty.
        public const string NRPT_IPSEC               = "IPSECCARestriction";
        public const string NRPT_NAME                = "Name"; // Required
        public const string NRPT_VERSION             = "Version";
        /// <summary>
        /// Two label pairs: NRPT_COMMENT_STRING with NRPT_DISPLAY_NAME_VAL, and
        /// WS1_NRPT_COMMENT_STRING with WS1_NRPT_DISPLAY_NAME_VAL.
        /// </summary>
        public const string NRPT_COMMENT_STRING       = "NRPT by Evteto Tunnel";
        public const int    NRPT_CONFIG_OPTIONS_VAL  = 8;
        public const string NRPT_DISPLAY_NAME_VAL    = "Evteto Tunnel NRPT";
        public const string WS1_NRPT_DISPLAY_NAME_VAL = "Ws1 Tunnel NRPT";
        public const string WS1_NRPT_COMMENT_STRING   = "NRPT by Ws1 Tunnel";

        public const string SYSTEM_PROCESS   = "system";
        /// <summary>
        /// Eight strings, one for each of the eight LOG_LEVEL members in Enums.cs; the warning
        /// level is spelled "Warning" here.
        /// </summary>
        public const string LogLevelAlways    = "Always";
        public const string LogLevelNone      = "None";
        public const string LogLevelError     = "Error";
        public const string LogLevelWarn      = "Warning";
        public const string LogLevelInfo      = "Info";
        public const string LogLevelDebug     = "Debug";
        public const string LogLevelTrace     = "Trace";
        public const string LogLevelDump      = "Dump";

        /// <summary>
        /// SearchList under the TCP/IP parameters key holds the system DNS suffix search list.
        /// </summary>
        public const string TCP_IP_DNS_SEARCH_REGISTRY  = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters";
        public const string TCP_IP_DNS_SEARCH_KEY       = @"SearchList";
        public const string PARAMETERS_REGISTRY_KEY     = @"Parameters";
        public const string BACKUP_REGISTRY_KEY         = @"Backup";

        /// <summary>
        /// 3 * 60 = 180 seconds.
        /// </summary>
        public const int CACHE_LIFE = 3 * 60; // In seconds

        // User profile Constants
        public const int     DEFAULT_ENROLLMENT_THREAD_POLLTIME = 5;
        public const int     DEFAULT_NET_POLLTIME               = 5;
        public const int     DEFAULT_ENROLLMENT_WAIT_TIMEOUT    = 120;

        /// <summary>
        /// These strings match the TUNNEL_MODE member names exactly, so Enum.ToString and
        /// Enum.Parse convert between the strings and the enum without extra mapping.
        /// </summary>
        public const string  FULL_TUNNELMODE_STR    = "FULL_TUNNEL";
        public const string  PERAPP_TUNNELMODE_STR  = "PERAPP_TUNNEL";

        // CTRL+ALT+DEL support attributes
        public const string WINDOWS_MANAGER = "Window Manager";
        /// <summary>
        /// Each user-name string pairs with the display name above it; the trailing hyphen makes it
        /// a prefix rather than a whole account name.
        /// </summary>
        public const string DWM_USER_NAME   = "DWM-";
        public const string FONT_DRIVER_HOST = "Font Driver Host";
        public const string UMDF_USER_NAME = "UMFD-";

        public const String MIMEGETCA = "application/x-x509-ca-cert";
        public const String MIMEGETCARA = "application/x-x509-ca-ra-cert";
        public const String MIMEPKI = "application/x-pki-message";
        /// <summary>
        /// V2 and V3 each name one version in the content-type parameter, while
        /// SECURECHANNELVERSIONVALL lists 3, 2 and 1 in a single parameter.
        /// </summary>
        public const String SECURECHANNELVERSIONV2 = "application/octet-stream; version=2";
        public const String SECURECHANNELVERSIONV3 = "application/octet-stream; version=3";
        public const String SECURECHANNELVERSIONVALL = "application/octet-stream; version=3,2,1";

        /// <summary>
        /// Each SVCHOST_ALLOW_* value fills its own byte (bits 16 to 23, 8 to 15 and 0 to 7), so
        /// they can be combined with | and tested with &amp; without overlapping.
        /// </summary>
        public const int SVCHOST_ALLOW_EVERYTHING       = 0x00FF0000;
        public const int SVCHOST_ALLOW_NON_DNS_TRAFFIC  = 0x0000FF00;
        public const int SVCHOST_ALLOW_DNS_TRAFFIC      = 0x000000FF;
        /// <summary>
        /// Written in uppercase, so a case-sensitive ordinal comparison matches only an uppercase
        /// path.
        /// </summary>
        public const string SVCHOST_PATH                 = "C:\\WINDOWS\\SYSTEM32\\SVCHOST.EXE";
        /// <summary>
        /// TUNNELUI_PATH is TUNNELEXE_DIR plus "\\TunnelUI.exe"; OLD_TUNNELEXE_DIR differs from
        /// TUNNELEXE_DIR only in its middle folder.
        /// </summary>
        public const string TUNNELUI_PATH                = "C:\\Program Files\\Renvivan\\EvviNo Tunnel\\TunnelUI.exe";
        public const string TUNNELEXE_DIR                = "C:\\Program Files\\Renvivan\\EvviNo Tunnel";
        public const string OLD_TUNNELEXE_DIR           = "C:\\Program Files\\EvteTo\\EvviNo Tunnel";

        // Scripts location
        public const string GET_SIGNATURE_SCRIPT = "\\Scripts\\get_signature.ps1";
        /// <summary>
        /// Script paths start with a backslash and are meant to be appended to a folder by string
        /// concatenation, as ShutdownScriptLocation below shows. Path.Combine treats an argument
        /// that starts with a backslash as rooted and drops the folder before it.
        /// </summary>
        public const string BLOCK_ALL_TRAFFIC_LOCKDOWN_SCRIPT = "\\Scripts\\block_all_traffic_lockdown.ps1";
        public const string ADD_SHUTDOWN_SCRIPT_REG = "\\Scripts\\add_shutdown_script_regedit.reg";
        public const string ADD_DRIVER_CERT_TO_TRUSTED_STORE = "\\Scripts\\add_driver_cert_to_trusted_store.ps1";
        public const string UNINSTALL_DRIVERS_SCRIPT = "\\Scripts\\uninstall_wsone_drivers.ps1";

        public const int TOKEN_ASSIGN_PRIMARY     = 0x00000001;
        public const int TOKEN_DUPLICATE          = 0x00000002;
        public const int TOKEN_IMPERSONATE        = 0x00000004;
        public const int TOKEN_QUERY              = 0x00000008;
        public const int TOKEN_QUERY_SOURCE       = 0x00000010;
        public const int TOKEN_ADJUST_PRIVILEGES  = 0x00000020;
        public const int TOKEN_ADJUST_GROUPS      = 0x00000040;
        public const int TOKEN_ADJUST_DEFAULT     = 0x00000080;
        public const int TOKEN_ADJUST_SESSIONID   = 0x00000100;
        /// <summary>
        /// 0xFF is the OR of the eight bits from TOKEN_ASSIGN_PRIMARY (0x01) to
        /// TOKEN_ADJUST_DEFAULT (0x80); TOKEN_ADJUST_SESSIONID (0x100) falls outside it.
        /// </summary>
        public const int TOKEN_ALL_ACCESS_P       = 0x000000FF;

        public const uint WAIT_OBJECT_0   = 0x00000000;
        /// <summary>
        /// Win32 wait results: 0 means the first object was signalled and 258 (0x102) means the
        /// timeout passed.
        /// </summary>
        public const uint WAIT_TIMEOUT    = 258;
        public const uint WAIT_FAILED     = 0xFFFFFFFF;

        // MDM Status Field
        public const string DISPLAY_VERSION = "DisplayVersion";

        // Crash Constants
        public const string EVVINO_TUNNEL = "EvviNo Tunnel Service";
        public const string EVVINO_UEM_HUB = "EvviNo Intelligent Hub Installer";
        /// <summary>
        /// Windows Error Reporting LocalDumps key; the two *_CRASH_KEY values are executable file
        /// names, the form LocalDumps uses for its per-application subkeys.
        /// </summary>
        public const string REGISTRY_CRASH_LOCATION_TUNNEL = @"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps";
        public const string DumpFolderPath = @"C:\ProgramData\EvviNo Tunnel";
        public const string TUNNEL_SERIVCE_CRASH_KEY = "EvviNoTunnel.exe";
        public const string TUNNEL_UI_CRASH_KEY = "TunnelUI.exe";

        //Protection Agent
        public const string ProtectionagentBundleId = "com.ws1.windows-tunnel";

        /// <summary>
        /// Unauthorized, InternalServerError, NotFound, NotModified and Forbidden match
        /// System.Net.HttpStatusCode member names, so HttpStatusCode.ToString() produces these
        /// exact strings.
        /// </summary>
        public const string UnauthorizedError = "Unauthorized";
        public const string InternalServerError = "InternalServerError";
        public const string NotFoundError = "NotFound";

        public const string HttpError = "HttpError";
        public const string HttpNotModified = "NotModified";
        /// <summary>
        /// The first device ID location is under the Windows provisioning tree and is read with
        /// UdidKeyName.
        /// </summary>
        public const string DeviceUdidRegistryKeyPath = @"SOFTWARE\Microsoft\Provisioning\OMADM\MDMDeviceID";
        /// <summary>
        /// The trailing backslash lets a service name be appended directly to form that service's
        /// key.
        /// </summary>
        public const string WindowsServicesRegistryPath = @"SYSTEM\CurrentControlSet\services\";        
        public const string UdidKeyName  = "DeviceClientId";
        public const string ForbiddenError = "Forbidden";
        public const string TooManyRequests = "TooManyRequests";

        //
        // V2 Udid constants
        //
        public const string UdidV2KeyName = "DeviceUDID";
        /// <summary>
        /// The V2 device ID lives under this program's own registry tree and is read with
        /// UdidV2KeyName.
        /// </summary>
        public const string DeviceUdidRegistryKeyPathV2 = @"SOFTWARE\EvviNo Tunnel\DeviceUdid";
        /// <summary>
        /// HTTP header names are case-insensitive, so the lowercase spelling matches any casing the
        /// server sends.
        /// </summary>
        public const string LanvarenServerVersionHeader = "x-aw-version";

        //
        // Database Version
        //
        public const string DatabaseVersion = @"2.0";

        public const string Mdm = "MDM";
        public const string Stc = "STC";
        /// <summary>
        /// Three ASCII periods, not the single ellipsis character, so it adds three characters to a
        /// string's length.
        /// </summary>
        public const string Ellipses = "...";
        public const string WebViewLoaderDll = "runtimes";

        //Tunnel Windows diagnostics event
        public const string NoProcessPresent = "NoProcessPresent";
        public const string NoKeyFound = "NoKeyFound";
        public const string KeyPresent = "KeyPresent";
        public const string Windows10WithoutOMADM = "Windows10WithoutOMADM";

        //Universal Diagnostics Event
        public const string AgentBehaviour = "AgentBehaviour";
        public const string Status = "Status";
        public const string Completed = "Completed";
        public const string Started = "Started";
        /// <summary>
        /// Etag is a standard HTTP header whose names are compared case-insensitively; UserEtag is
        /// not a standard header name.
        /// </summary>
        public const string EtagHeaderName = "Etag";
        public const string EtagUserHeaderName = "UserEtag";
        public const string UserProfileName = "UserProfile";
        public const string DeviceProfileName = "DeviceProfile";
        public const string DefaultUserProfileFriendlyName = "DefaultUserProfileFriendlyName";
        public const string DefaultDeviceProfileFriendlyName = "DefaultDeviceProfileFriendlyName";
        public const int RapidDtrMajorVersion = 23;
        /// <summary>
        /// C# has no octal literals, so 09 is simply 9; together with the major value this gives 23
        /// and 9.
        /// </summary>
        public const int RapidDtrMinorVersion = 09;

        //ACL
        public const string Owner = "CREATOR OWNER";
        /// <summary>
        /// These are account names rather than SIDs, so turning them into accounts depends on the
        /// names the system uses.
        /// </summary>
        public const string Admins = "BUILTIN\\Administrators";
        public const string System = "NT AUTHORITY\\SYSTEM";

        public const string Awcm = "awcm";
        public const string AwcmHostname = "hostname";
        public const string AwcmPort = "port";
        public const string ClientCertSubjectPart = "vpn.lanvaren.com";
        public const string UserAgent = "ws1.Windows.Tunnel.Client";
        public const string NoUserProfilesFound = "No User Profiles Found";

        //Constants for checking managed or unmanaged profile
        //and profile that has to installed on device
        public const string TunnelManagedProfileKey = "tunnel_managed_profile";
        /// <summary>
        /// A key=value query fragment with no leading "?" or "&amp;", so the caller adds the
        /// separator.
        /// </summary>
        public const string DeviceContextParam = "profile_context=Device";
        public const string FriendlyName = "FriendlyName";
        public const string IsDefault = "IsDefaultTunnelProfile";
        public const string ProfileUuid = "ProfileUuid";
        /// <summary>
        /// The same string as REG_TUNNELCONFIGSYNCURL above.
        /// </summary>
        public const string Endpoint = "TunnelConfigurationSyncEndpointUrl";
        public const string TunnelData = "TunnelData";
        public const string TunnelLiteDbData = "TunnelLiteDbData";

        public const string OldDbRegistryKey = "vellatroTunnelSecure";
        /// <summary>
        /// The old and current database key names are both kept, so both can be checked or moved
        /// from one to the other.
        /// </summary>
        public const string DbRegistryKey = "TunnelSecure";
        public const string WS1TunnelLockDownRuleName = "WS1TunnelLockDownRule";

        public const string ShutdownScriptKey = "Script";
        public const string UseInternalDnsForDomains = "use_internal_dns_for_domains";
        /// <summary>
        /// Written in full as TUNNELEXE_DIR followed by "\\Scripts\\disable_network_adapters.ps1",
        /// so it does not follow changes to TUNNELEXE_DIR.
        /// </summary>
        public const string ShutdownScriptLocation = "C:\\Program Files\\Renvivan\\EvviNo Tunnel\\Scripts\\disable_network_adapters.ps1";
        public const string TunVpnMode = "tun";
        public const string FilterVpnMode = "filter";
        public const string ActiveWebProbeHost = "ActiveWebProbeHost";
        /// <summary>
        /// 5 * 1000 = 5000 milliseconds, the same period as UDP_FLOW_AGEOUT_TIMER but a separate
        /// constant.
        /// </summary>
        public const int CaptivePortalDetectInvokeTimer = 5 * 1000; // 5sec
        public const string CaptivePortalProbeBaseUrl = "http://www.msftconnecttest.com/connecttest.txt";
        public const int Ws1NetInterfaceType = 53;
        /// <summary>
        /// 0 marks a timestamp that has not been set.
        /// </summary>
        public const int UninitializedTimeStamp = 0;
        public const int MaxRecentActivityItems = 100;
    }
}
