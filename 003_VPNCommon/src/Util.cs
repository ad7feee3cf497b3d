using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace VPNCommon
{
    /// <summary>
    /// Registry reads and writes under HKLM at the paths of Constants, and small helpers shared by
    /// the service and the UI. The members that Configuration.Reset calls (GetLocalIP,
    /// GetLocalIPv6, GetConfigurationMode, GetSystemV6RegistryVal) must not call
    /// Configuration.GetInstance(). A missing key or value gives the default, never an exception.
    /// </summary>
    public static class Util
    {
        private static readonly Log4Net Logger = Log4Net.GetLogger();

        /// <summary>
        /// Native layout of the process and thread handles and ids of a started process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr HProcess;
            public IntPtr HThread;
            public int DwProcessId;
            public int DwThreadId;
        }

        #region registry
        /// <summary>
        /// Mono's registry loses a key that two threads open and close at the same time (its
        /// values read as missing), so the reads and writes of the tunnel's settings take turns.
        /// </summary>
        public static readonly object RegistryLock = new object();

        private static object GetRegistryValue(string keyPath, string valueName)
        {
            lock (RegistryLock)
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key?.GetValue(valueName);
            }
        }

        private static bool SetRegistryValue(string keyPath, string valueName, object value, RegistryValueKind kind)
        {
            try
            {
                lock (RegistryLock)
                using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    key.SetValue(valueName, value, kind);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.LogException(e, string.Format("Writing registry value {0}\\{1} failed.", keyPath, valueName));
                return false;
            }
        }

        /// <summary>
        /// Copies a key with its values and subkeys, overwriting values of the same name.
        /// </summary>
        private static void CopyKey(RegistryKey source, RegistryKey target)
        {
            foreach (var name in source.GetValueNames())
            {
                target.SetValue(name, source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(name));
            }
            foreach (var subKeyName in source.GetSubKeyNames())
            {
                using (var sourceSubKey = source.OpenSubKey(subKeyName))
                using (var targetSubKey = target.CreateSubKey(subKeyName))
                {
                    CopyKey(sourceSubKey, targetSubKey);
                }
            }
        }

        private static void CopyKey(string sourcePath, string targetPath)
        {
            using (var source = Registry.LocalMachine.OpenSubKey(sourcePath))
            using (var target = Registry.LocalMachine.CreateSubKey(targetPath))
            {
                CopyKey(source, target);
            }
        }

        private static bool KeyExists(string keyPath)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Returns the value converted to type, or defaultValue when the key or value is missing or
        /// does not convert. A single string read as string[] becomes a one-line array.
        /// </summary>
        public static object FetchConfigurationFromRegistry(string keyPath, string valueName, object defaultValue, Type type, bool logValue)
        {
            object value = defaultValue;
            try
            {
                var raw = GetRegistryValue(keyPath, valueName);
                if (raw != null)
                {
                    value = type.IsInstanceOfType(raw) ? raw :
                            type == typeof(string[]) ? new[] { Convert.ToString(raw) } :
                            Convert.ChangeType(raw, type);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, string.Format("Reading registry value {0}\\{1} failed.", keyPath, valueName));
            }

            if (logValue)
            {
                Logger.DebugLog("Registry {0}\\{1} = {2}", keyPath, valueName, value);
            }
            return value;
        }

        public static object FetchConfigurationFromDeviceProfileRegistry(string valueName, object defaultValue, Type type, bool logValue)
        {
            return FetchConfigurationFromRegistry(Constants.REGISTRY_LOCATION, valueName, defaultValue, type, logValue);
        }

        public static object FetchConfigurationFromUserProfileRegistry(string valueName, object defaultValue, Type type, bool logValue)
        {
            return FetchConfigurationFromRegistry(Constants.REGISTRY_LOCATION_USER_PROFILE, valueName, defaultValue, type, logValue);
        }

        /// <summary>
        /// Reads an XML document stored as a string or as lines of a multi-string value and
        /// deserializes it; a missing value gives default(T).
        /// </summary>
        public static T DeserializeXmlFromRegistry<T>(string keyPath, string valueName, object defaultValue, Type type, bool addProductKeyPrefix, bool decrypt)
        {
            var value = FetchConfigurationFromRegistry(keyPath, valueName, defaultValue, type, false);
            var xml = value is string[] lines ? string.Join(Environment.NewLine, lines) : value as string;
            if (string.IsNullOrWhiteSpace(xml))
            {
                return default(T);
            }

            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Stores value as text (an int log level becomes "4"); false when the write fails.
        /// </summary>
        public static bool UpdateRegistryKeyStringValue(string keyPath, string valueName, object value)
        {
            return SetRegistryValue(keyPath, valueName, Convert.ToString(value), RegistryValueKind.String);
        }

        public static bool UpdateDBRegistryKeyBinaryValue(string subKeyName, string valueName, byte[] value)
        {
            return SetRegistryValue(Constants.REGISTRY_LOCATION + "\\" + subKeyName, valueName, value, RegistryValueKind.Binary);
        }

        public static byte[] GetDBKeyFromRegistry(string valueName)
        {
            return GetDBKeyFromRegistryForLiteDB(valueName, Constants.REGISTRY_DB_LOCATION) as byte[];
        }

        public static object GetDBKeyFromRegistryForLiteDB(string valueName, string keyPath)
        {
            return GetRegistryValue(keyPath, valueName);
        }

        /// <summary>
        /// The tunnel is on unless TunnelState says "false". Returns the transition made, NOCHANGE
        /// when the state was already the requested one, or ERROR when the write fails.
        /// </summary>
        public static TUNNEL_STATE UpdateTunnelStateRegistry(bool enable)
        {
            var enabled = Convert.ToBoolean(FetchConfigurationFromDeviceProfileRegistry(Constants.REG_TUNNELSTATE, Constants.TUNNEL_BOOL_TRUE, typeof(bool), false));
            if (!UpdateRegistryKeyStringValue(Constants.REGISTRY_LOCATION, Constants.REG_TUNNELSTATE, enable ? Constants.TUNNEL_BOOL_TRUE : Constants.TUNNEL_BOOL_FALSE))
            {
                return TUNNEL_STATE.ERROR;
            }
            return enabled == enable ? TUNNEL_STATE.NOCHANGE : enable ? TUNNEL_STATE.DISABLED_TO_ENABLED : TUNNEL_STATE.ENABLED_TO_DISABLED;
        }

        public static bool SetEnrollmentStatus(bool enrolled)
        {
            return UpdateRegistryKeyStringValue(Constants.REGISTRY_LOCATION, Constants.ENROLLMENTSTATUS, enrolled ? Constants.TUNNEL_BOOL_TRUE : Constants.TUNNEL_BOOL_FALSE);
        }

        public static bool GetEnrollmentStatus()
        {
            return (bool)FetchConfigurationFromDeviceProfileRegistry(Constants.ENROLLMENTSTATUS, false, typeof(bool), false);
        }

        public static bool SetProfileStatus(bool status)
        {
            return UpdateRegistryKeyStringValue(Constants.REGISTRY_LOCATION, Constants.PROFILESTATUS, status ? Constants.TUNNEL_BOOL_TRUE : Constants.TUNNEL_BOOL_FALSE);
        }

        /// <summary>
        /// "MDM" or "STC" from ConfigMode\Mode; "MDM" when the value is missing, never null.
        /// </summary>
        public static string GetConfigurationMode()
        {
            var mode = Convert.ToString(FetchConfigurationFromRegistry(Constants.REGISTRY_CONFIGMODE_LOCATION, Constants.CONFIG_MODE, Constants.Mdm, typeof(string), false));
            return string.IsNullOrWhiteSpace(mode) ? Constants.Mdm : mode;
        }

        /// <summary>
        /// The Hub agent marks a finished device enrollment with Status "Completed".
        /// </summary>
        public static bool GetHubEnrollmentStatus()
        {
            var status = Convert.ToString(FetchConfigurationFromRegistry(Constants.HUB_UEM_ENROLLMENT_STATUS_KEY, Constants.HUB_UEM_ENROLLMENT_STATUS_VALUE, string.Empty, typeof(string), false));
            return string.Equals(status, Constants.Completed, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A standalone (STC) install on a device that the Hub has since enrolled is managed from
        /// then on, so the stored mode becomes MDM.
        /// </summary>
        public static void CheckAndUpdateClientMode()
        {
            if (!string.Equals(GetConfigurationMode(), Constants.Mdm, StringComparison.OrdinalIgnoreCase))
            {
                Logger.InfoLog("Hub enrolled device, client mode changed to {0}", Constants.Mdm);
                UpdateRegistryKeyStringValue(Constants.REGISTRY_CONFIGMODE_LOCATION, Constants.CONFIG_MODE, Constants.Mdm);
            }
        }

        /// <summary>
        /// Moves the settings of an install under the old vendor key ("..., Inc.") to the current
        /// key, once: nothing happens when the current key already exists.
        /// </summary>
        public static void CheckAndSetIncSubKey()
        {
            try
            {
                if (KeyExists(Constants.OLD_REGISTRY_LOCATION) && !KeyExists(Constants.REGISTRY_LOCATION))
                {
                    CopyKey(Constants.OLD_REGISTRY_LOCATION, Constants.REGISTRY_LOCATION);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(CheckAndSetIncSubKey));
            }
        }

        /// <summary>
        /// With true, keeps a copy of the DNS client policy key (unless one is kept already); with
        /// false, drops the copy.
        /// </summary>
        public static void BackupSubKey(bool backup)
        {
            var source = Constants.DNSCLIENT_REGISTRY_LOC + "\\" + Constants.DNSCLIENT_REGISTRY_KEY;
            var copy = Constants.DNSCLIENT_REGISTRY_LOC_BACKUP + "\\" + Constants.DNSCLIENT_REGISTRY_KEY;
            try
            {
                if (!backup)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(copy, false);
                }
                else if (KeyExists(source) && !KeyExists(copy))
                {
                    CopyKey(source, copy);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(BackupSubKey));
            }
        }

        /// <summary>
        /// Puts the DNS client policy key back as it was kept by BackupSubKey(true).
        /// </summary>
        public static void RestoreDnsClient()
        {
            var target = Constants.DNSCLIENT_REGISTRY_LOC + "\\" + Constants.DNSCLIENT_REGISTRY_KEY;
            var copy = Constants.DNSCLIENT_REGISTRY_LOC_BACKUP + "\\" + Constants.DNSCLIENT_REGISTRY_KEY;
            try
            {
                if (KeyExists(copy))
                {
                    Registry.LocalMachine.DeleteSubKeyTree(target, false);
                    CopyKey(copy, target);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(RestoreDnsClient));
            }
        }

        /// <summary>
        /// Product name, release and build of Windows; where those values are missing, the
        /// runtime's own OS version stands in for the name.
        /// </summary>
        public static string GetOSDetails()
        {
            try
            {
                var product = Registry.GetValue(Constants.OS_REGISTRY_LOCATION, Constants.OS_OSINFO, null) ?? Environment.OSVersion.VersionString;
                var release = Registry.GetValue(Constants.OS_REGISTRY_LOCATION, Constants.OS_VERSION, string.Empty);
                var build = Registry.GetValue(Constants.OS_REGISTRY_LOCATION, Constants.OS_BUILD_MAJOR, string.Empty);
                var ubr = Registry.GetValue(Constants.OS_REGISTRY_LOCATION, Constants.OS_BUILD_MINOR, string.Empty);
                return string.Format("OS: {0}, Version: {1}, Build: {2}.{3}", product, release, build, ubr);
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(GetOSDetails));
                return "OS: " + Environment.OSVersion.VersionString;
            }
        }

        /// <summary>
        /// Reads Tcpip6 DisabledComponents; false, with the default 0, when it is not set.
        /// </summary>
        public static bool GetSystemV6RegistryVal(out uint disabledComponents)
        {
            disabledComponents = uint.Parse(Constants.DEFAULT_IPV6_DISABLED_COMPONENTS);
            try
            {
                var value = GetRegistryValue(Constants.IPV6_STACK_REGISTRY_LOCATION, Constants.V6_DISABLED_COMPONENTS_KEY);
                if (value == null)
                {
                    return false;
                }
                disabledComponents = value is int dword ? unchecked((uint)dword) : Convert.ToUInt32(value);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(GetSystemV6RegistryVal));
                return false;
            }
        }
        #endregion

        public static string GetDeviceUdid()
        {
            return Configuration.GetInstance().GetDeviceUdid();
        }

        public static bool IsInteractiveUserLoggedIn()
        {
            return string.Equals(Configuration.GetInstance()[Configuration.C_INTERACTIVE_USER], Constants.TUNNEL_BOOL_TRUE, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsUserProfileEnable()
        {
            return Configuration.GetInstance().GetUserProfileEnabledFlag();
        }

        public static bool RapidDtrEnabled()
        {
            return string.Equals(Configuration.GetInstance()[Configuration.C_ENABLE_RAPID_DTR], Constants.TUNNEL_BOOL_TRUE, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetLocalIP()
        {
            return GetLocalAddress(AddressFamily.InterNetwork);
        }

        public static string GetLocalIPv6()
        {
            return GetLocalAddress(AddressFamily.InterNetworkV6);
        }

        /// <summary>
        /// First address of the family on an interface that is not down and not loopback (IPv6
        /// link-local addresses skipped); empty when there is none.
        /// </summary>
        private static string GetLocalAddress(AddressFamily family)
        {
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus == OperationalStatus.Down || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    foreach (var address in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == family && !IPAddress.IsLoopback(address.Address) && !address.Address.IsIPv6LinkLocal)
                        {
                            return address.Address.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(GetLocalAddress));
            }
            return string.Empty;
        }

        /// <summary>
        /// Level from its name in Constants ("Warning", "Debug", ...); NONE for any other name.
        /// </summary>
        public static LOG_LEVEL GetLogLevel(string levelName)
        {
            switch (levelName)
            {
                case Constants.LogLevelAlways: return LOG_LEVEL.LOG_LVL_ALWAYS;
                case Constants.LogLevelError: return LOG_LEVEL.LOG_LVL_ERROR;
                case Constants.LogLevelWarn: return LOG_LEVEL.LOG_LVL_WARNING;
                case Constants.LogLevelInfo: return LOG_LEVEL.LOG_LVL_INFO;
                case Constants.LogLevelDebug: return LOG_LEVEL.LOG_LVL_DEBUG;
                case Constants.LogLevelTrace: return LOG_LEVEL.LOG_LVL_TRACE;
                case Constants.LogLevelDump: return LOG_LEVEL.LOG_LVL_DUMP;
                default: return LOG_LEVEL.LOG_LVL_NONE;
            }
        }

        /// <summary>
        /// Sums up a configuration state: VPN_CONFIG_SUCCESS_ALL, VPN_CONFIG_FAILED for any failed
        /// step, else VPN_CONFIG_IN_PROGRESS.
        /// </summary>
        public static TUNNEL_CONFIG_STATE GetConfigState(TUNNEL_CONFIG_STATE state)
        {
            switch (state)
            {
                case TUNNEL_CONFIG_STATE.VPN_CONFIG_SUCCESS_ALL:
                    return TUNNEL_CONFIG_STATE.VPN_CONFIG_SUCCESS_ALL;
                case TUNNEL_CONFIG_STATE.VPN_CONFIG_BEACON_FAILED:
                case TUNNEL_CONFIG_STATE.VPN_FETCH_DTR_CONFIG_FAILED:
                case TUNNEL_CONFIG_STATE.VPN_FETCH_OTP_FAILED:
                case TUNNEL_CONFIG_STATE.VPN_FETCH_SCEP_METADATA_FAILED:
                case TUNNEL_CONFIG_STATE.VPN_SCEP_ENROLLMENT_FAILED:
                case TUNNEL_CONFIG_STATE.VPN_CONFIG_FAILED:
                    return TUNNEL_CONFIG_STATE.VPN_CONFIG_FAILED;
                default:
                    return TUNNEL_CONFIG_STATE.VPN_CONFIG_IN_PROGRESS;
            }
        }

        /// <summary>
        /// A server answer fails when it is not JSON or carries a Status other than "Success";
        /// result gets that Status.
        /// </summary>
        public static bool CheckForSuccess(string json, out string result)
        {
            result = string.Empty;
            try
            {
                var status = JObject.Parse(json)["Status"];
                if (status == null)
                {
                    return true;
                }
                result = status.ToString();
                return string.Equals(result, "Success", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(CheckForSuccess));
                return false;
            }
        }

        /// <summary>
        /// Environment variables in the path are expanded in the caller's own context.
        /// </summary>
        public static bool IsApplicationExist(string path)
        {
            try
            {
                return File.Exists(Environment.ExpandEnvironmentVariables(path).Trim());
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(IsApplicationExist));
                return false;
            }
        }

        /// <summary>
        /// Splits at the commas that are not inside brackets, e.g. "a.com,b.com:{80,443}" gives
        /// "a.com" and "b.com:{80,443}".
        /// </summary>
        public static void SplitFirstLevelConfig(string config, List<string> items)
        {
            if (string.IsNullOrEmpty(config))
            {
                return;
            }

            int depth = 0, start = 0;
            for (int index = 0; index < config.Length; index++)
            {
                var c = config[index];
                if (c == '{' || c == '[' || c == '(')
                {
                    depth++;
                }
                else if (c == '}' || c == ']' || c == ')')
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    items.Add(config.Substring(start, index - start));
                    start = index + 1;
                }
            }
            items.Add(config.Substring(start));
        }
    }
}
