using System;

namespace VPNCommon
{
    /// <summary>
    /// Device identity and Hub agent values read from HKLM; a missing value gives an empty UDID or
    /// false.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// The device id of the Windows MDM enrollment.
        /// </summary>
        public static string GetDeviceUdidFromRegistry()
        {
            return ReadString(Constants.DeviceUdidRegistryKeyPath, Constants.UdidKeyName);
        }

        /// <summary>
        /// The device UDID kept under the tunnel's own key.
        /// </summary>
        public static string GetDeviceUdidFromRegistryV2()
        {
            return ReadString(Constants.DeviceUdidRegistryKeyPathV2, Constants.UdidV2KeyName);
        }

        /// <summary>
        /// True when the Hub agent reports itself started.
        /// </summary>
        public static bool GetUemHubAgentStatus()
        {
            return string.Equals(ReadString(Constants.HUB_UEM_REGISTRY_KEY, Constants.HUB_UEM_AGENT_STATUS), Constants.Started, StringComparison.OrdinalIgnoreCase);
        }

        private static string ReadString(string keyPath, string valueName)
        {
            return Convert.ToString(Util.FetchConfigurationFromRegistry(keyPath, valueName, string.Empty, typeof(string), false));
        }
    }
}
