using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using TunnelClient.Storage;
using VPNCommon;

namespace VPNUtils
{
    /// <summary>
    /// Checks the tunnel profile that the configuration fetch wrote to the registry (under the
    /// device key, or under UserProfile in the user's context) and the certificates it needs;
    /// each fault sets its PROFILE_CONF_STATUS bit.
    /// </summary>
    public static class ConfigurationValidator
    {
        private static readonly Log4Net Logger = Log4Net.GetLogger();

        public static PROFILE_CONF_STATUS ValidateDeviceConfigurationStatus(bool interactiveUser)
        {
            var userContext = interactiveUser && Util.IsUserProfileEnable();
            var status = ValidateDeviceTrafficRulesEx(out _, userContext);
            try
            {
                var tunnelConfiguration = Util.DeserializeXmlFromRegistry<TunnelConfiguration>(RegistryLocation(userContext), Constants.REG_TUNNELCONGIFURATION, null, typeof(string[]), false, false);
                if (tunnelConfiguration == null)
                {
                    status |= PROFILE_CONF_STATUS.TC_ABSENT;
                }
                else if (!IsHostAndPort(tunnelConfiguration.Server))
                {
                    status |= PROFILE_CONF_STATUS.TC_INVALID;
                }

                var deviceUdid = Util.GetDeviceUdid();
                var serverThumbprints = DatabaseHelper.Instance.GetServerCertificateEntity(deviceUdid, string.Empty).Select(c => c.CertificateThumbprint).ToList();
                if (serverThumbprints.Count == 0 || !serverThumbprints.All(t => FindInStore(StoreName.Root, StoreLocation.LocalMachine, X509FindType.FindByThumbprint, t)))
                {
                    status |= PROFILE_CONF_STATUS.SERVER_CERT_ABSENT;
                }
                // In the user's context the UI checks the user's own client certificate.
                if (!userContext)
                {
                    status |= ValidateTunnelClientCertificates(deviceUdid, validateInClientRoot: true);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(ValidateDeviceConfigurationStatus));
                status |= PROFILE_CONF_STATUS.INTERNAL_ERROR;
            }
            Logger.DebugLog("ValidateDeviceConfigurationStatus {0}", status);
            return status;
        }

        /// <summary>
        /// Reads the traffic rules; they are absent when the value is missing, invalid when it is
        /// no TrafficRules XML, and empty when they hold no rule.
        /// </summary>
        public static PROFILE_CONF_STATUS ValidateDeviceTrafficRulesEx(out TrafficRules trafficRules, bool userContext)
        {
            trafficRules = null;
            try
            {
                trafficRules = Util.DeserializeXmlFromRegistry<TrafficRules>(RegistryLocation(userContext), Constants.REG_DEVICETRAFFICRULES, null, typeof(string[]), false, false);
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(ValidateDeviceTrafficRulesEx));
                return PROFILE_CONF_STATUS.DTR_INVALID;
            }

            if (trafficRules == null)
            {
                return PROFILE_CONF_STATUS.DTR_ABSENT;
            }
            return trafficRules.TrafficRuleList == null || trafficRules.TrafficRuleList.Count == 0 ? PROFILE_CONF_STATUS.DTR_EMPTY : PROFILE_CONF_STATUS.SUCCESS;
        }

        /// <summary>
        /// Looks for the device's client certificate, whose subject names the device UDID, in the
        /// personal store of the machine (validateInClientRoot) or of the current user.
        /// </summary>
        public static PROFILE_CONF_STATUS ValidateTunnelClientCertificates(string udid, bool validateInClientRoot)
        {
            var location = validateInClientRoot ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
            return !string.IsNullOrEmpty(udid) && FindInStore(StoreName.My, location, X509FindType.FindBySubjectName, udid) ?
                   PROFILE_CONF_STATUS.SUCCESS : PROFILE_CONF_STATUS.CLIENT_CERT_ABSENT;
        }

        private static bool FindInStore(StoreName name, StoreLocation location, X509FindType findType, string value)
        {
            var store = new X509Store(name, location);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Find(findType, value, false).Count > 0;
            }
            finally
            {
                store.Close();
            }
        }

        private static string RegistryLocation(bool userContext)
        {
            return userContext ? Constants.REGISTRY_LOCATION_USER_PROFILE : Constants.REGISTRY_LOCATION;
        }

        private static bool IsHostAndPort(string server)
        {
            var separator = server?.LastIndexOf(':') ?? -1;
            return separator > 0 && ushort.TryParse(server.Substring(separator + 1), out var port) && port > 0;
        }
    }
}
