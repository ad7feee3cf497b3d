/*
 * Turns a tunnel payload object into the profile configuration objects. The entry method fills a
 * ProfileConfiguration from three independent builders: tunnel settings, device traffic rules and
 * a custom XML block. Each builder logs and returns null when its section is missing or invalid,
 * so a profile can come back partly filled. Authentication details come from a separate public
 * method that the entry method does not call. A shared private helper flattens string lists into
 * comma-joined strings, and all methods are static, sharing only the logger.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using VPNCommon;

#endregion

namespace TunnelClient.Entity
{
    /// <summary>
    /// Converts the tunnel payload into the profile configuration objects
    /// </summary>
    public class JsonToXMLProfileAdapter
    {
        private static readonly Log4Net Log = Log4Net.GetLogger();

        /// <summary>
        /// Returns null only when the payload itself is null. Otherwise each of the three sections
        /// is built on its own and any of them may be null, so callers must check each one.
        /// </summary>
        public static ProfileConfiguration GetProfileXMLFromTunnelPayload(TunnelPaylodRoot configPayload, string deviceUdid)
        {
            ProfileConfiguration profileConfiguration = null;
            if (configPayload != null)
            {
                profileConfiguration = new ProfileConfiguration();
                profileConfiguration.TunnelConfiguration = GetTunnelConfig(configPayload, deviceUdid);
                profileConfiguration.TrafficRules = GetDTRConfig(configPayload);
                profileConfiguration.CustomConfiguration = GetCustomConfig(configPayload);
            }
            return profileConfiguration;
        }

        /// <summary>
        /// Builds tunnel settings only when gateway and configuration both exist, the host is
        /// non-null and the port is positive; otherwise it logs a warning and returns null. The
        /// root must be non-null, which GetProfileXMLFromTunnelPayload checks before calling.
        /// </summary>
        public static TunnelConfiguration GetTunnelConfig(TunnelPaylodRoot root, string deviceUdid)
        {
            TunnelConfiguration tunnelConfig = null;
            if (root.gateway == null || root.configuration == null)
            {
                Log.WarnLog("payload gateway/config null");
            }
            else if (root.gateway.host == null || root.gateway.port <= 0)
            {
                Log.WarnLog("payload host/port invalid");
            }
            else
            {
                tunnelConfig = new TunnelConfiguration();
                tunnelConfig.ConnectionName = root.configuration.name;
                tunnelConfig.ConnectionType = "10";
                // Host and port are joined by a colon, so host h with port 443 gives "h:443".
                tunnelConfig.Server = root.gateway.host + ":" + root.gateway.port.ToString();
                tunnelConfig.DeviceUid = deviceUdid;

                var domains = string.Empty;
                // A null domain list leaves TunnelDomainResolution unset, while an empty list sets
                // it to an empty string.
                if (root.configuration.domains != null)
                {
                    domains = GetCommSeperatedFromList(root.configuration.domains);
                    tunnelConfig.TunnelDomainResolution = domains;
                }

                // Flags are written as the lowercase literals "true"/"false", not bool.ToString(),
                // which would give "True"/"False".
                tunnelConfig.EnhancedDomainResolution = root.configuration.enhanced_domain_resolution ? "true" : "false";
                tunnelConfig.IsUserProfileEnabled = root.configuration.user_profile ? "true" : "false";
                tunnelConfig.ApplicationIntegrityCheckEnabled = root.configuration.application_integrity_check_enabled ? "true" : "false";

                var trustedNetworks = string.Empty;
                // Same rule as for domains: a null list leaves TrustedNetworkDetection unset.
                if (root.configuration.trusted_network_detection != null)
                {
                    trustedNetworks = GetCommSeperatedFromList(root.configuration.trusted_network_detection);
                    tunnelConfig.TrustedNetworkDetection = trustedNetworks;
                }
            }
            return tunnelConfig;
        }

        /// <summary>
        /// Builds details only for the SCEP or PKI types, matched ignoring case; any other type, or
        /// no authentication section, returns null. Property keys are matched with
        /// string.CompareTo, so they must be spelled exactly; unknown keys are ignored, a repeated
        /// key keeps its last value and values are trimmed. An exception, such as a null type,
        /// property list, key or value, is logged at debug level, and whatever authDetails holds at
        /// that point is returned, which can be a partly filled object.
        /// </summary>
        public static AuthenticationDetails GetAuthenticationDetails(TunnelPaylodRoot root, string profileUuid)
        {
            AuthenticationDetails authDetails = null;
            try
            {
                if (root.authentication != null && root.authentication.type.Equals("SCEP", StringComparison.OrdinalIgnoreCase))
                {
                    authDetails = new AuthenticationDetails();
                    foreach (var prop in root.authentication.properties)
                    {
                        if (prop.key.CompareTo("Issuer") == 0)
                            authDetails.Issuer = prop.value.Trim();

                        if (prop.key.CompareTo("OneTimeTokenUrl") == 0)
                            authDetails.OneTimeTokenUrl = prop.value.Trim();

                        if (prop.key.CompareTo("ScepCertificateUrl") == 0)
                            authDetails.ScepCertificateUrl = prop.value.Trim();
                    }
                    authDetails.ProfileUuid = profileUuid;
                    authDetails.Type = root.authentication.type;
                }

                // The types exclude each other, so at most one branch runs; this one reads
                // GetCertificateUrl where the SCEP branch reads ScepCertificateUrl.
                if (root.authentication != null && root.authentication.type.Equals("PKI", StringComparison.OrdinalIgnoreCase))
                {
                    authDetails = new AuthenticationDetails();
                    foreach (var prop in root.authentication.properties)
                    {
                        if (prop.key.CompareTo("Issuer") == 0)
                            authDetails.Issuer = prop.value.Trim();

                        if (prop.key.CompareTo("OneTimeTokenUrl") == 0)
                            authDetails.OneTimeTokenUrl = prop.value.Trim();

                        if (prop.key.CompareTo("GetCertificateUrl") == 0)
                            authDetails.GetCertificateUrl = prop.value.Trim();
                    }
                    authDetails.ProfileUuid = profileUuid;
                    authDetails.Type = root.authentication.type;
                }
            }
            catch (Exception e)
            {
                Log.DebugLog("Cannot parse AuthenticationDetails from Tunnel Payload {0}", e.Message);
            }
            return authDetails;
        }

        /// <summary>
        /// Produces rules when the rule set and configuration exist and a default action is
        /// present; configuration is only checked, not read. Rules from every payload entry are
        /// flattened in order into one list, and null payload entries are skipped. TrafficRuleList
        /// stays null when the payload list is empty.
        /// </summary>
        public static TrafficRules GetDTRConfig(TunnelPaylodRoot root)
        {
            TrafficRules trafficRules = null;
            if (root.device_traffic_rule_set == null || root.configuration == null)
            {
                Log.WarnLog("payload DTR/config null");
            }
            else if (root.device_traffic_rule_set.default_action == null)
            {
                Log.ErrorLog("payload DTR default action is null");
            }
            else
            {
                trafficRules = new TrafficRules();
                trafficRules.DefaultAction = root.device_traffic_rule_set.default_action;
                trafficRules.TunnelMode = root.device_traffic_rule_set.tunnel_mode;

                if (root.device_traffic_rule_set.payload.Count > 0)
                {
                    var ruleList = new List<TrafficRule>();
                    foreach (var payload in root.device_traffic_rule_set.payload)
                    {
                        if (payload == null)
                            continue;

                        foreach (var rule in payload.rules)
                        {
                            var trafficRule = new TrafficRule();
                            trafficRule.Applications = new Applications();

                            // Destinations are comma-joined, e.g. ["a","b"] gives "a,b"; a null or
                            // empty list leaves Destination null.
                            if (rule.destinations != null && rule.destinations.Count > 0)
                            {
                                trafficRule.Destination = GetCommSeperatedFromList(rule.destinations);
                            }

                            trafficRule.SequenceNumber = rule.serial_number;
                            trafficRule.TrafficAction = rule.action.type;

                            // The list is created only for a non-empty applications list, so a
                            // rule without applications keeps an Applications object whose list is
                            // null.
                            if (rule.applications != null && rule.applications.Count > 0)
                            {
                                trafficRule.Applications.ApplicationList = new List<VPNCommon.Application>();
                            }

                            // The ?? fallback makes a null applications list iterate zero times
                            // instead of throwing.
                            foreach (var app in rule.applications ?? new List<Application>())
                            {
                                var application = new VPNCommon.Application();
                                application.SigningInfo = new VPNCommon.SigningInfo();
                                // A missing signing_info gives a null SubjectName rather than an
                                // exception.
                                application.SigningInfo.SubjectName = app.signing_info?.subject_name;
                                application.Type = app.type;
                                application.FriendlyName = app.friendly_name;
                                // The bundle identifier is carried in the application's Text
                                // property.
                                application.Text = app.bundle_id;
                                trafficRule.Applications.ApplicationList.Add(application);
                            }

                            ruleList.Add(trafficRule);
                        }
                    }
                    trafficRules.TrafficRuleList = ruleList;
                }
            }
            return trafficRules;
        }

        /// <summary>
        /// Joins items with a comma and no spaces: ["a","b","c"] gives "a,b,c", one item gives
        /// itself and an empty list gives an empty string. Callers check the list for null first.
        /// </summary>
        private static string GetCommSeperatedFromList(List<string> list)
        {
            var result = string.Empty;
            for (int index = 0; index < list.Count; index++)
            {
                if (index != 0)
                    result = result + "," + list[index];
                else
                    result += list[index];
            }
            return result;
        }

        /// <summary>
        /// Deserializes custom_configuration_xml into a CustomConfiguration with XmlSerializer. A
        /// null string returns null. Malformed XML, a root element that does not match the type, or
        /// a missing configuration section throws inside the try, is logged at debug level and also
        /// returns null.
        /// </summary>
        private static CustomConfiguration GetCustomConfig(TunnelPaylodRoot root)
        {
            CustomConfiguration customConfig = null;
            try
            {
                if (root.configuration.custom_configuration_xml != null)
                {
                    var customXml = root.configuration.custom_configuration_xml;
                    var serializer = new XmlSerializer(typeof(CustomConfiguration));
                    using (var reader = new StringReader(customXml))
                    {
                        customConfig = (CustomConfiguration)serializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception e)
            {
                Log.DebugLog("Cannot parse CustomConfiguration from Tunnel Payload {0}", e.Message);
            }
            return customConfig;
        }
    }
}
