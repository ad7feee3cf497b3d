/*
 * Object model for the tunnel payload, certificate metadata and tunnel discovery responses. The
 * snake_case property names match the JSON keys, so Newtonsoft.Json binds them by name, while
 * PascalCase members get explicit JsonProperty names. The root's meta section repeats the identity
 * of the gateway, configuration and rule set; TunnelEntityUtil copies it into the top-level
 * sections, and JsonToXMLProfileAdapter reads those sections to build profile settings. The
 * classes hold data only, apart from ScepProfileEntity's ToString.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
#endregion

namespace TunnelClient.Entity
{
    /// <summary>
    /// Object model for tunnel payload
    /// </summary>
    public class TunnelPaylodRoot
    {
        /// <summary>
        /// Identity copy of the three sections; UpdateEntityFromMeta needs it and all three of its
        /// sections to be present.
        /// </summary>
        public Meta meta { get; set; }
        public Gateway gateway { get; set; }
        public Authentication authentication { get; set; }
        public DeviceTrafficRuleSet device_traffic_rule_set { get; set; }
        public Configuration configuration { get; set; }
        public List<Config.MessageDetails> messaging { get; set; }
    }
    /// <summary>
    /// Per-rule action; its type becomes the rule's TrafficAction when traffic rules are built.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Action
    {
        public string type { get; set; }
        public string authentication { get; set; }
        public string host { get; set; }
    }
    /// <summary>
    /// An application a traffic rule applies to; bundle_id, type, friendly_name and the signing
    /// subject are copied into the profile's application entries.
    /// </summary>
    public class Application
    {
        public string bundle_id { get; set; }
        public string application_id { get; set; }
        public string type { get; set; }
        public string friendly_name { get; set; }
        public Config.SigningInfo signing_info { get; set; }
    }
    /// <summary>
    /// The builders recognize SCEP and PKI types and read the properties by key name.
    /// </summary>
    public class Authentication
    {
        public string type { get; set; }
        public List<Property> properties { get; set; }
    }
    public class CertificateEntity
    {
        public string CertificateData { get; set; }
        public string CertificateType { get; set; }
        public string CertificateName { get; set; }
        public string CertificateThumbprint { get; set; }
        public string CertificatePassword { get; set; }
        public CertificateLocation StoreLocation { get; set; }
        public CertificateStore CertificateStore { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidUpto { get; set; }
    }
    /// <summary>
    /// Numbering starts at 1, so a StoreLocation that was never set holds 0, which names no member.
    /// </summary>
    public enum CertificateLocation
    {
        User = 1,
        Machine = 2,
    }
    /// <summary>
    /// Personal is 0, so it is what an unset CertificateStore holds.
    /// </summary>
    public enum CertificateStore
    {
        Personal = 0,
        TrustedRoot = 1,
        TrustedPublishers = 2,
        UnTrustedCertificates = 3,
        TrustedPeople = 4
    }
    public class Configuration
    {
        public string og_uuid { get; set; }
        public string uuid { get; set; }
        public string version { get; set; }
        public string name { get; set; }
        public bool enhanced_domain_resolution { get; set; }
        public List<string> trusted_network_detection { get; set; }
        public List<string> domains { get; set; }
        public double sync_interval { get; set; }
        public List<object> platform_custom_settings { get; set; }
        public string custom_configuration_xml { get; set; }
        public bool user_profile { get; set; }
        public bool application_integrity_check_enabled { get; set; }
    }
    public class DeviceTrafficRuleSet
    {
        public string og_uuid { get; set; }
        public string uuid { get; set; }
        public string version { get; set; }
        public string name { get; set; }
        /// <summary>
        /// The traffic rule builder needs this value; when it is null no traffic rules are
        /// produced.
        /// </summary>
        public string default_action { get; set; }
        public List<Payload> payload { get; set; }
        public string tunnel_mode { get; set; }
    }
    public class Gateway
    {
        public string og_uuid { get; set; }
        public string uuid { get; set; }
        public string version { get; set; }
        public string name { get; set; }
        public string host { get; set; }
        /// <summary>
        /// Must be positive for tunnel settings to be built.
        /// </summary>
        public int port { get; set; }
        public List<TlsServerCertificate> tls_server_certificates { get; set; }
    }
    public class Meta
    {
        public DeviceTrafficRuleSet device_traffic_rule_set { get; set; }
        public Gateway gateway { get; set; }
        public Configuration configuration { get; set; }
    }
    /// <summary>
    /// Binds the JSON key one_time_token to the onetimeToken property through JsonProperty.
    /// </summary>
    public class one_time_token
    {
        [JsonProperty("one_time_token")]
        public string onetimeToken { get; set; }
    }
    public class Payload
    {
        public string platform { get; set; }
        public List<Rule> rules { get; set; }

    }
    public class CertMetaData
    {
        [JsonProperty("ResponseType")]
        public string ResponseType { get; set; }
        [JsonProperty("Pkcs12")]
        public string Pkcs12 { get; set; }

        [JsonProperty("Password")]
        public string Password { get; set; }

        [JsonProperty("SubjectName")]
        public string SubjectName { get; set; }

        [JsonProperty("SubjectAlternateName")]
        public string SubjectAlternateName { get; set; }

        [JsonProperty("Challenge")]
        public string Challenge { get; set; }

        [JsonProperty("Url")]
        public string Url { get; set; }


        /// <summary>
        /// With DefaultValueHandling.Populate, a missing KeyUsage is set to -1 on deserialization
        /// rather than 0, so -1 marks an absent value; KeySize works the same way.
        /// </summary>
        [DefaultValue(-1)]
        [JsonProperty("KeyUsage", DefaultValueHandling = DefaultValueHandling.Populate)]
        public int KeyUsage { get; set; }


        [DefaultValue(-1)]
        [JsonProperty("KeySize", DefaultValueHandling = DefaultValueHandling.Populate)]
        public int KeySize { get; set; }

        /// <summary>
        /// A missing KeyType becomes an empty string rather than null.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty("KeyType", DefaultValueHandling = DefaultValueHandling.Populate)]
        public string KeyType { get; set; }

        [JsonProperty("Success")]
        public int Success { get; set; }
    }

    public class ScepProfileEntity
    {
        public string Issuer { get; set; }
        public string OneTimeTokenUrl { get; set; }
        public string ScepCertificateUrl { get; set; }

        /// <summary>
        /// Single-line form such as "Issuer;X OneTimeTokenUrl;Y ScepCertificateUrl;Z", with null
        /// fields printed as nothing.
        /// </summary>
        public override string ToString()
        {
            return "Issuer;" + Issuer + " OneTimeTokenUrl;" + OneTimeTokenUrl + " ScepCertificateUrl;" + ScepCertificateUrl;
        }
    }
    /// <summary>
    /// Wraps the SCEP settings with organization and device identifiers; ParseScepEntity fills only
    /// ScepEntity.
    /// </summary>
    public class ScepProfileEntityExt
    {
        public ScepProfileEntity ScepEntity { get; set; }
        public string OgId { get; set; }
        public string DeviceUdId { get; set; }
    }
    public class Property
    {
        public string key { get; set; }
        public string value { get; set; }
    }
    public class TlsServerCertificate
    {
        public bool active { get; set; }
        public string certificate { get; set; }

    }
    public class Rule
    {
        /// <summary>
        /// Kept as a string and copied unchanged into the rule's SequenceNumber.
        /// </summary>
        public string serial_number { get; set; }
        public Action action { get; set; }
        public List<string> destinations { get; set; }
        public List<Application> applications { get; set; }
    }

    /// <summary>
    /// Object to process Tunnel Discovery URL
    /// </summary>
    public class Value
    {
        public string endpoint { get; set; }
        public string friendly_name { get; set; }
        public string uuid { get; set; }
        public bool is_default { get; set; }

    }
    /// <summary>
    /// A discovery entry; ParseTEndpointValue reads only the first entry's first value.
    /// </summary>
    public class Endpoint
    {
        public string key { get; set; }
        public List<Value> value { get; set; }
    }
    public class TunnelDiscoveryRoot
    {
        public List<Endpoint> endpoints { get; set; }
    }
}
