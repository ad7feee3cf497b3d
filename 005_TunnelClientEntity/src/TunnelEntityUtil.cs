/*
 * Static helpers for tunnel payloads and discovery responses. One copies identifying fields from
 * the payload's meta section into its top-level sections, one extracts SCEP settings from the
 * authentication properties, and one picks the first endpoint from a discovery response. They
 * share only the logger and handle errors differently: the first rethrows, the second returns null
 * and the third logs and returns an empty string.
 */
#region Usings

using System;
using TunnelClient.Entity;
using VPNCommon;

#endregion

namespace TunnelClient.Entity
{
    public class TunnelEntityUtil
    {
        private static readonly Log4Net Log = Log4Net.GetLogger();

        /// <summary>
        /// Copy identifiers from the meta section into the payload sections
        /// </summary>
        /// <param name="tunnelPayload"></param>
        public static void UpdateEntityFromMeta(TunnelPaylodRoot tunnelPayload)
        {
            // Overwrites og_uuid, uuid, name and version of the rule set, configuration and
            // gateway with their meta counterparts, in that order. All six sections must be
            // non-null; if one is missing, the sections already copied stay updated, and the error
            // is logged and rethrown.
            try
            {
                tunnelPayload.device_traffic_rule_set.og_uuid = tunnelPayload.meta.device_traffic_rule_set.og_uuid;
                tunnelPayload.device_traffic_rule_set.uuid = tunnelPayload.meta.device_traffic_rule_set.uuid;
                tunnelPayload.device_traffic_rule_set.name = tunnelPayload.meta.device_traffic_rule_set.name;
                tunnelPayload.device_traffic_rule_set.version = tunnelPayload.meta.device_traffic_rule_set.version;

                tunnelPayload.configuration.og_uuid = tunnelPayload.meta.configuration.og_uuid;
                tunnelPayload.configuration.uuid = tunnelPayload.meta.configuration.uuid;
                tunnelPayload.configuration.name = tunnelPayload.meta.configuration.name;
                tunnelPayload.configuration.version = tunnelPayload.meta.configuration.version;

                tunnelPayload.gateway.og_uuid = tunnelPayload.meta.gateway.og_uuid;
                tunnelPayload.gateway.uuid = tunnelPayload.meta.gateway.uuid;
                tunnelPayload.gateway.name = tunnelPayload.meta.gateway.name;
                tunnelPayload.gateway.version = tunnelPayload.meta.gateway.version;
            }
            catch (Exception e)
            {
                Log.LogException(e, nameof(UpdateEntityFromMeta));
                throw e;
            }
        }

        /// <summary>
        /// Reads the authentication properties without checking the authentication type. Keys must
        /// match exactly under CompareTo, values are trimmed, a repeated key keeps its last value,
        /// and OgId and DeviceUdId stay unset. A missing section or a null list, key or value is
        /// logged and gives null.
        /// </summary>
        public static ScepProfileEntityExt ParseScepEntity(TunnelPaylodRoot payloadRoot)
        {
            ScepProfileEntityExt scepEntity = null;
            try
            {
                scepEntity = new ScepProfileEntityExt();
                scepEntity.ScepEntity = new ScepProfileEntity();
               
                foreach (var prop in payloadRoot.authentication.properties)
                {
                    if (prop.key.CompareTo("Issuer") == 0)
                        scepEntity.ScepEntity.Issuer = prop.value.Trim();

                    if (prop.key.CompareTo("OneTimeTokenUrl") == 0)
                        scepEntity.ScepEntity.OneTimeTokenUrl = prop.value.Trim();

                    if (prop.key.CompareTo("ScepCertificateUrl") == 0)
                        scepEntity.ScepEntity.ScepCertificateUrl = prop.value.Trim();
                }
                
            }
            catch (Exception e)
            {
                Log.LogException(e, nameof(ParseScepEntity));
                scepEntity = null;
               
            }
            return scepEntity;
        }

        /// <summary>
        /// Parse Root Entity
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        public static string ParseTEndpointValue(TunnelDiscoveryRoot root)
        {
            var strEndpoint = string.Empty;
            // Returns the endpoint of the first value of the first entry, ignoring is_default and
            // later entries; a null root or an empty endpoint or value list logs an error and
            // returns an empty string.
            if (root == null || root.endpoints.Count <= 0)
            {
                Log.ErrorLog("null root tunnel endpoint");
                return strEndpoint;
            }
            else
            {
                
                if(root.endpoints[0].value == null || root.endpoints[0].value.Count <= 0)
                {
                    Log.ErrorLog("Null Tunnel Endpoint Value");
                    return strEndpoint;
                }
                else
                {
                    strEndpoint = root.endpoints[0].value[0].endpoint; 
                    return strEndpoint;
                }
                
            }
            
        }

    }
}
