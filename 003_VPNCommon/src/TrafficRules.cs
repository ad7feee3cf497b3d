using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VPNCommon
{
    /// <summary>
    /// XML model of the device traffic rules: the default action, the tunnel mode (FULL_TUNNEL or
    /// PERAPP_TUNNEL) and one TrafficRule element per rule, with no wrapper element.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "TrafficRules")]
    public class TrafficRules
    {
        [XmlElement(ElementName = "DefaultAction")]
        public string DefaultAction { get; set; }
        [XmlElement(ElementName = "TunnelMode")]
        public string TunnelMode { get; set; }
        [XmlElement(ElementName = "TrafficRule")]
        public List<TrafficRule> TrafficRuleList { get; set; }
    }

    /// <summary>
    /// One rule: its applications, the comma-separated destinations and the action for them.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "TrafficRule")]
    public class TrafficRule
    {
        [XmlElement(ElementName = "Applications")]
        public Applications Applications { get; set; }
        [XmlElement(ElementName = "Destination")]
        public string Destination { get; set; }
        [XmlElement(ElementName = "SequenceNumber")]
        public string SequenceNumber { get; set; }
        [XmlElement(ElementName = "TrafficAction")]
        public string TrafficAction { get; set; }
    }

    [Serializable]
    [XmlRoot(ElementName = "SigningInfo")]
    public class SigningInfo
    {
        [XmlElement(ElementName = "SubjectName")]
        public string SubjectName { get; set; }
    }
}
