using System;
using System.Xml.Serialization;

namespace VPNCommon
{
    /// <summary>
    /// XML profile built from a tunnel payload: the tunnel settings, the traffic rules and the
    /// custom settings; a section the payload lacks stays null and is left out.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "ProfileConfiguration")]
    public class ProfileConfiguration
    {
        [XmlElement(ElementName = "TunnelConfiguration")]
        public TunnelConfiguration TunnelConfiguration { get; set; }
        [XmlElement(ElementName = "TrafficRules")]
        public TrafficRules TrafficRules { get; set; }
        [XmlElement(ElementName = "CustomConfiguration")]
        public CustomConfiguration CustomConfiguration { get; set; }
    }

    /// <summary>
    /// Tunnel settings; Server is "host:port", flags are "true"/"false" and lists are
    /// comma-separated.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "TunnelConfiguration")]
    public class TunnelConfiguration
    {
        [XmlElement(ElementName = "ConnectionName")]
        public string ConnectionName { get; set; }
        [XmlElement(ElementName = "ConnectionType")]
        public string ConnectionType { get; set; }
        [XmlElement(ElementName = "Server")]
        public string Server { get; set; }
        [XmlElement(ElementName = "DeviceUid")]
        public string DeviceUid { get; set; }
        [XmlElement(ElementName = "TunnelDomainResolution")]
        public string TunnelDomainResolution { get; set; }
        [XmlElement(ElementName = "EnhancedDomainResolution")]
        public string EnhancedDomainResolution { get; set; }
        [XmlElement(ElementName = "IsUserProfileEnabled")]
        public string IsUserProfileEnabled { get; set; }
        [XmlElement(ElementName = "ApplicationIntegrityCheckEnabled")]
        public string ApplicationIntegrityCheckEnabled { get; set; }
        [XmlElement(ElementName = "TrustedNetworkDetection")]
        public string TrustedNetworkDetection { get; set; }
    }
}
