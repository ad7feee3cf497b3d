/*
 * Declares the shared enums and interop structs: log levels, tunnel and configuration states, wire
 * op codes and flow actions, disconnect reasons, authentication step codes, profile status flags,
 * and Win32 service, token, security-attribute and terminal-session types. Members with explicit
 * values pin numbers that must not move, while the others are numbered by position, so inserting a
 * member into an implicit run shifts every member after it. SystemNetworkModes takes its numbers
 * from Constants, and the structs depend on field declaration order for their memory layout.
 */
using System;

namespace VPNCommon
{
    /// <summary>
    /// Larger numbers mean more verbose output, with DUMP at 6; ALWAYS at -1 sits below NONE at 0.
    /// </summary>
    public enum LOG_LEVEL
    {
        LOG_LVL_DUMP = 6,
        LOG_LVL_TRACE = 5,
        LOG_LVL_DEBUG = 4,
        LOG_LVL_INFO = 3,
        LOG_LVL_WARNING = 2,
        LOG_LVL_ERROR = 1,
        LOG_LVL_NONE = 0,
        LOG_LVL_ALWAYS = -1
    }

    /// <summary>
    /// Numbered by position from 0, so NOCHANGE is 6.
    /// </summary>
    public enum TUNNEL_STATE
    {
        ENABLED = 0,
        DISABLED,
        ERROR,
        ENABLED_TO_DISABLED,
        DISABLED_TO_ENABLED,
        CONFIG_CHANGED,
        NOCHANGE
    }

    /// <summary>
    /// The explicit values leave gaps (2, 5 and 10 to 15 are unused); VPN_SCEP_ENROLLMENT_SCCESS is
    /// 19.
    /// </summary>
    public enum TUNNEL_CONFIG_STATE
    {
        VPN_CONFIG_NOT_INITIALIZED = 0,
        VPN_CONFIG_SEND_BEACON = 1,
        VPN_CONFIG_BEACON_FAILED = 3,
        VPN_CONFIG_START_CONFIG_FETCH = 4,
        VPN_FETCH_DTR_CONFIG_FAILED = 6,
        VPN_START_FETCH_OTP = 7,
        VPN_FETCH_OTP_FAILED = 8,
        VPN_START_FETCH_SCEP_METADATA = 9,
        VPN_FETCH_SCEP_METADATA_FAILED = 16,
        VPN_START_SCEP_ENROLLMENT = 17,
        VPN_START_SCEP_ENROLLING = 18,
        VPN_SCEP_ENROLLMENT_SCCESS = 19,
        VPN_SCEP_ENROLLMENT_FAILED = 20,
        VPN_CONFIG_IN_PROGRESS = 21,
        VPN_CONFIG_SUCCESS_ALL = 22,
        VPN_CONFIG_FAILED = 23
    }

    public enum TUNNEL_MODE
    {
        FULL_TUNNEL = 0,
        PERAPP_TUNNEL
    }

    public enum VPN_RESULT
    {
        VPN_ERROR = -11,
        VPN_OK = 0,
    }

    public enum VPN_STATE {
        VPN_CONNECTED = 0,
        VPN_CONNECTING,
        VPN_DISCONNECTED
    }

    public enum SAML_AUTH_MODE
    {
        MULTI_AUTH_DISABLED = 0,
        MULTI_AUTH_SAML,
        MULTI_AUTH_RADIUS,
        MULTI_AUTH_RSA_AA
    }

    /// <summary>
    /// These are the standard IP protocol numbers for TCP (6) and UDP (17).
    /// </summary>
    public enum VPN_PROTOCOL
    {
        TCP = 6,
        UDP = 17
    }

    /// <summary>
    /// AW_CLIENT_INFO is 32 and the next six count on from it: AW_PUSH 33, AW_PING 34,
    /// AW_PING_RESPONSE 35, AW_DISCONNECT 36, AW_SERVER_FULL 37, AW_PUSH_COMPLETE 38. Explicit
    /// values resume at 42.
    /// </summary>
    public enum VPN_OP_CODE
    {
        AW_CLIENT_INFO = 32,
        AW_PUSH,
        AW_PING,
        AW_PING_RESPONSE,
        AW_DISCONNECT,
        AW_SERVER_FULL,
        AW_PUSH_COMPLETE,
        AW_MULTI_AUTH_MODE = 42,
        AW_MULTI_AUTH = 43,
        AW_MULTI_AUTH_FAILED = 44,
        AW_MULTI_AUTH_JWT_TOKEN = 49,
        AW_SOCKS5_DATA = 50,
        AW_SOCKS5_RESPONSE = 54,
        AW_SOCKS5_FLOW_CLOSE = 56,
        AW_SOCKS5_FLOW_CTRL = 58,
        AW_SOCKS5_FLOW_SHUTDOWN = 59
    }

    /// <summary>
    /// NONE is 0, the default for an unset field; the rest run from 1 to 5 by position.
    /// </summary>
    public enum VPN_ACTION
    {
        NONE = 0,
        TUNNEL,
        BYPASS,
        BLOCK,
        PROXY,
        RESOLVE_BYPASS_TRAFFIC_INTERNALLY_EXTERNALLY
    }

    public enum SEND_QUEUE_EVENTS
    {
        CONTROL_QUEUE = 0,
        DATA_QUEUE
    } 

    /// <summary>
    /// Positional numbering gives MULTI_AUTH_FAILURE_API_FAILED the value 10, so the explicit 11 on
    /// VPN_DEVICE_NOT_COMPLIANT continues the run; VPN_SAML_AUTH_FAILED ends it at 17.
    /// </summary>
    public enum VPN_DISCONNECTED_REASON
    {
        VPN_IDLE_NO_TRAFFIC = 0,
        VPN_SERVER_DNS_FAILED,
        VPN_SERVER_NOT_REACHABLE,
        VPN_SSL_HANDSHAKE_FAILURE,
        VPN_CONFIG_FETCH_FAILED,
        VPN_WHITELIST_CHECK_FAILED,
        MULTI_AUTH_FAILURE_ADAPTIVE_AUTH,
        MULTI_AUTH_FAILURE_NOT_MANAGED,
        MULTI_AUTH_FAILURE_BLOCKED,
        MULTI_AUTH_FAILURE_CERT_REVOKED,
        MULTI_AUTH_FAILURE_API_FAILED,
        VPN_DEVICE_NOT_COMPLIANT = 11,
        VPN_CONNECTED_TO_TRUSTED_NETWORK,
        VPN_TUNNEL_DISABLED,
        VPN_TUNNEL_SYSTEM_SERVICE_NOT_RUNNING,
        VPN_TUNNEL_DRIVER_SERVICE_NOT_RUNNING,
        VPN_TUNNEL_DISCONNECT_REASON_UNKNOWN,
        VPN_SAML_AUTH_FAILED
    }

    /// <summary>
    /// Each value is a char code, so 'N' is stored as 78, and casting a received char to this enum
    /// gives the member with that letter.
    /// </summary>
    public enum MULTI_AUTH_STATE
    {
        SAML_INIT_NONE = 'N',
        SAML_AUTHNREQUEST_REDIRECT = 'R',
        SAML_ASSERTION_FRAG = 'F',
        SAML_ASSERTION_END = 'E',
        SAML_ASSERTION_FAILED = 'X',
        SAML_AUTHN_SUCCESS = 'S',
		SAML_AUTHN_EXPIRED = 'D',
        SAML_JWT_AUTHNREQUEST_REDIRECT = 'J'
    }
    /// <summary>
    /// Uses the letters 'N' and 'S' for different meanings than MULTI_AUTH_STATE, so a char has to
    /// be cast to the right one of the two enums.
    /// </summary>
    public enum JWT_COMMAND
    {
        MFA_JWT_TOKEN_NONE = 'N',
        MFA_JWT_TOKEN_SAVE = 'S',
        MFA_JWT_TOKEN_INVALIDATE = 'I',
        MFA_JWT_TOKEN_VALIDATE = 'V',
        MFA_NO_JWT_TOKEN = 'E',
        MFA_JWT_TOKEN_CHALLENGE = 'C'
    }
    /// <summary>
    /// 0, 1 and 2 are the same numbers as System.Net.Sockets.SocketShutdown Receive, Send and Both.
    /// </summary>
    public enum FLOW_SHUTDOWN
    {
      SHUT_RD   = 0,              /* No more receptions.  */
      SHUT_WR,               /* No more transmissions.  */
      SHUT_RDWR       /* No more receptions or transmissions.  */
    }

    /// <summary>
    /// SUCCESS is 0 and sets no bit. SERVER_CERT_CUSTOM_SN_ABSENT is 0x100 + 0x20 = 0x120, the same
    /// as INTERNAL_ERROR | CLIENT_CERT_ABSENT, so HasFlag(CLIENT_CERT_ABSENT) is true for it.
    /// </summary>
    [Flags]
    public enum PROFILE_CONF_STATUS
    {
        SUCCESS = 0x00,
        DTR_ABSENT = 0x01,
        DTR_EMPTY = 0x02,
        DTR_INVALID = 0x04,
        TC_ABSENT = 0x08,
        TC_INVALID = 0x10,
        CLIENT_CERT_ABSENT = 0x20,
        SERVER_CERT_ABSENT = 0x40,
        SERVER_INVALID_CERT_CHAIN = 0x80,
        INTERNAL_ERROR = 0x100,
        SERVER_CERT_CUSTOM_SN_ABSENT = INTERNAL_ERROR + CLIENT_CERT_ABSENT,
    }

    public enum KERNEL_TRACE_STATE
    {
        /// <summary>
        /// Numbered by position from 0 to 3.
        /// </summary>
        KERNEL_TRACE_STRATED = 0,
        KERNEL_TRACE_STOPPED,
        KERNEL_TRACE_ERROR,
        IN_PROGRESS,
    }

    /// <summary>
    /// Same values as Constants.SYSTEM_NETWORK_IPV4ONLY, IPV6ONLY and DUAL.
    /// </summary>
    public enum SystemNetworkModes
    {
        /// <summary>
        /// No member has the value 0, so default(SystemNetworkModes) matches no named mode.
        /// </summary>
        IPv4Only = Constants.SYSTEM_NETWORK_IPV4ONLY,
        IPv6Only = Constants.SYSTEM_NETWORK_IPV6ONLY,
        DualStack = Constants.SYSTEM_NETWORK_DUAL
    }

    /// <summary>
    /// The values 1 to 7 are the Win32 service current-state codes; 0 is not a member.
    /// </summary>
    public enum ServiceState
    {
        SERVICE_STOPPED = 0x00000001,
        SERVICE_START_PENDING = 0x00000002,
        SERVICE_STOP_PENDING = 0x00000003,
        SERVICE_RUNNING = 0x00000004,
        SERVICE_CONTINUE_PENDING = 0x00000005,
        SERVICE_PAUSE_PENDING = 0x00000006,
        SERVICE_PAUSED = 0x00000007,
    }

    public struct ProcessInfo
    {
        /// <summary>
        /// A wrapper around one Util.PROCESS_INFORMATION value.
        /// </summary>
        public Util.PROCESS_INFORMATION PInfo;
    }

    // The options specified by SECURITY_IMPERSONATION_LEVEL are the same as those specified by the SECURITY_IMPERSONATION_LEVEL enumeration.
    public enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    /// <summary>
    /// Starts at 1, so 0 is not a valid token type.
    /// </summary>
    public enum TOKEN_TYPE
    {
        TokenPrimary = 1,
        TokenImpersonation
    }

    /// <summary>
    /// Field order sets the interop layout; NLength is the size field and BInheritHandle marshals
    /// by default as a 4-byte Win32 BOOL.
    /// </summary>
    public struct SECURITY_ATTRIBUTES
    {
        public UInt32 NLength;
        public IntPtr LPSecurityDescriptor;
        public bool BInheritHandle;
    }

    public enum WTS_CONNECTSTATE_CLASS
    {
        /// <summary>
        /// Numbered by position, from WTSActive at 0 to WTSInit at 9.
        /// </summary>
        WTSActive,              // User logged on to WinStation
        WTSConnected,           // WinStation connected to client
        WTSConnectQuery,        // In the process of connecting to client
        WTSShadow,              // Shadowing another WinStation
        WTSDisconnected,        // WinStation logged on without client
        WTSIdle,                // Waiting for client to connect
        WTSListen,              // WinStation is listening for connection
        WTSReset,               // WinStation is being reset
        WTSDown,                // WinStation is down due to error
        WTSInit                 // WinStation in initialization
    }

    public enum WTS_INFO_CLASS
    {
        /// <summary>
        /// Numbered by position from 0, so WTSUserName is 5 and WTSConnectState is 8; reordering
        /// would change which information is requested.
        /// </summary>
        WTSInitialProgram,
        WTSApplicationName,
        WTSWorkingDirectory,
        WTSOEMId,
        WTSSessionId,
        WTSUserName,
        WTSWinStationName,
        WTSDomainName,
        WTSConnectState,
        WTSClientBuildNumber,
        WTSClientName,
        WTSClientDirectory,
        WTSClientProductId,
        WTSClientHardwareId,
        WTSClientAddress,
        WTSClientDisplay,
        WTSClientProtocolType
    }

    public struct WTS_SESSION_INFO
    {
        /// <summary>
        /// The fields are readonly and filled only by marshalling; their order must follow the
        /// native layout.
        /// </summary>
        public readonly UInt32 SessionID;

        /// <summary>
        /// Marshalled as a pointer to an ANSI string and turned into a managed string on read.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
        public readonly String PWinStationName;

        public readonly WTS_CONNECTSTATE_CLASS State;
    }
}
