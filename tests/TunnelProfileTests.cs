/*
 * Converts a JSON tunnel payload into the XML profile with JsonToXMLProfileAdapter, passes it
 * through XmlSerializer and back, and checks the fields that come out. Because RoundTrip writes
 * the ProfileConfiguration to a string and reads it again, every check also covers the XML form.
 * The second test removes the gateway and the rule's applications and checks that the traffic
 * rules still convert.
 */
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using TunnelClient.Entity;
using VPNCommon;
using Xunit;

namespace TunnelClient.Tests
{
    public class TunnelProfileTests
    {
        /// <summary>
        /// The payload holds one gateway, a configuration with two domains and a custom XML block,
        /// and a rule set with one Windows rule that has two destinations and one application.
        /// </summary>
        private const string Payload = @"{
  ""gateway"": { ""host"": ""gateway.corp.example"", ""port"": 443 },
  ""configuration"": {
    ""name"": ""Corp"",
    ""domains"": [ ""corp.example"", ""intra.example"" ],
    ""enhanced_domain_resolution"": true,
    ""trusted_network_detection"": [ ""probe.corp.example"" ],
    ""custom_configuration_xml"": ""<CustomConfiguration><VpnMode>filter</VpnMode></CustomConfiguration>""
  },
  ""device_traffic_rule_set"": {
    ""default_action"": ""BYPASS"",
    ""tunnel_mode"": ""PERAPP_TUNNEL"",
    ""payload"": [ { ""platform"": ""windows"", ""rules"": [ {
      ""serial_number"": ""1"",
      ""action"": { ""type"": ""TUNNEL"" },
      ""destinations"": [ ""*.corp.example"", ""mail.corp.example"" ],
      ""applications"": [ { ""bundle_id"": ""C:\\Apps\\app.exe"", ""type"": ""FILE"", ""friendly_name"": ""App"", ""signing_info"": { ""subject_name"": ""CN=Corp"" } } ]
    } ] } ]
  }
}";

        /// <summary>
        /// Serializes to an in-memory string and deserializes with the same serializer, so a
        /// property that does not survive XML comes back empty and fails its assertion.
        /// </summary>
        private static ProfileConfiguration RoundTrip(ProfileConfiguration profile)
        {
            var serializer = new XmlSerializer(typeof(ProfileConfiguration));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, profile);
                using (var reader = new StringReader(writer.ToString()))
                {
                    return (ProfileConfiguration)serializer.Deserialize(reader);
                }
            }
        }

        [Fact]
        public void TunnelPayloadBecomesTheXmlProfileAndReadsBack()
        {
            var root = JsonConvert.DeserializeObject<TunnelPaylodRoot>(Payload);

            // The device id passed in becomes DeviceUid.
            var profile = RoundTrip(JsonToXMLProfileAdapter.GetProfileXMLFromTunnelPayload(root, "UDID-1"));

            var tunnel = profile.TunnelConfiguration;
            Assert.Equal("Corp", tunnel.ConnectionName);
            // Host and port are joined with a colon into Server, and list fields are joined with
            // commas, so the two domains become one comma-separated string.
            Assert.Equal("gateway.corp.example:443", tunnel.Server);
            Assert.Equal("UDID-1", tunnel.DeviceUid);
            Assert.Equal("corp.example,intra.example", tunnel.TunnelDomainResolution);
            // Booleans come through as lower-case strings, and IsUserProfileEnabled reads false.
            Assert.Equal("true", tunnel.EnhancedDomainResolution);
            Assert.Equal("false", tunnel.IsUserProfileEnabled);
            Assert.Equal("probe.corp.example", tunnel.TrustedNetworkDetection);

            Assert.Equal("BYPASS", profile.TrafficRules.DefaultAction);
            // The tunnel mode and the rule action are compared with enum names, so the XML keeps
            // the names PERAPP_TUNNEL and TUNNEL.
            Assert.Equal(nameof(TUNNEL_MODE.PERAPP_TUNNEL), profile.TrafficRules.TunnelMode);
            var rule = Assert.Single(profile.TrafficRules.TrafficRuleList);
            Assert.Equal("1", rule.SequenceNumber);
            Assert.Equal(VPN_ACTION.TUNNEL.ToString(), rule.TrafficAction);
            Assert.Equal("*.corp.example,mail.corp.example", rule.Destination);
            var application = Assert.Single(rule.Applications.ApplicationList);
            // The bundle_id becomes the element's text, and the escaped backslashes of the JSON
            // come out as single ones.
            Assert.Equal(@"C:\Apps\app.exe", application.Text);
            Assert.Equal("FILE", application.Type);
            Assert.Equal("App", application.FriendlyName);
            Assert.Equal("CN=Corp", application.SigningInfo.SubjectName);

            // A custom VpnMode of filter leaves IsTunVpnMode false.
            Assert.False(profile.CustomConfiguration.IsTunVpnMode);
        }

        [Fact]
        public void PayloadWithoutGatewayOrApplicationsStillGivesItsTrafficRules()
        {
            var root = JsonConvert.DeserializeObject<TunnelPaylodRoot>(Payload);
            root.gateway = null;
            root.device_traffic_rule_set.payload[0].rules[0].applications = null;

            var profile = RoundTrip(JsonToXMLProfileAdapter.GetProfileXMLFromTunnelPayload(root, "UDID-1"));

            // Without a gateway the whole tunnel configuration section is null, yet the rule and
            // its destinations still come through.
            Assert.Null(profile.TunnelConfiguration);
            Assert.Equal("*.corp.example,mail.corp.example", Assert.Single(profile.TrafficRules.TrafficRuleList).Destination);
        }
    }
}
