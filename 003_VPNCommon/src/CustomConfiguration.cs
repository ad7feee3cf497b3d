/*
 * XML model for a CustomConfiguration element in which each child element deserializes into a
 * string property. Flags, timeouts and modes therefore arrive as raw text and are not parsed or
 * validated here, and any element missing from the XML leaves its property null. IsTunVpnMode is
 * the only derived member: it maps the VpnMode text to a choice between tun and filter.
 */
using System;
using System.Xml.Serialization;


namespace VPNCommon
{
    [Serializable]
    [XmlRoot(ElementName = "CustomConfiguration")]
    public class CustomConfiguration
    {
        /// <summary>
        /// Every mapped property is a string, even when it holds a boolean or a number, so values
        /// such as "true", "True" or "1" reach callers exactly as written in the XML.
        /// </summary>
        [XmlElement(ElementName = "ExcludeFQDN")]
        public string ExcludeFQDN { get; set; }

        [XmlElement(ElementName = "ServerCertSN")]
        public string ServerCertSN { get; set; }

        [XmlElement(ElementName = "TrustedNetworkProbeUrl")]
        public string TrustedNetworkProbeUrl { get; set; }

        [XmlElement(ElementName = "KernelTracingFeature")]
        public string KernelTracingFeature { get; set; }

        [XmlElement(ElementName = "DnsSearchDomain")]
        public string DnsSearchDomain { get; set; }

        [XmlElement(ElementName = "ToggleTunnelFeature")]
        public string ToggleTunnelFeature { get; set; }

        [XmlElement(ElementName = "UseNativeDataPlane")]
        public string UseNativeDataPlane { get; set; }

        [XmlElement(ElementName = "UdpFlowAgeoutTime")]
        public string UdpFlowAgeoutTime { get; set; }

        [XmlElement(ElementName = "RdpUdpFlowAgeoutTime")]
        public string RdpUdpFlowAgeoutTime { get; set; }

        [XmlElement(ElementName = "KrbLdapUdpFlowAgeoutTime")]
        public string KrbLdapUdpFlowAgeoutTime { get; set; }

        [XmlElement(ElementName = "DnsIoTimeOut")]
        public string DnsIoTimeOut { get; set; }

        [XmlElement(ElementName = "OnDemand")]
        public string OnDemand { get; set; }

        [XmlElement(ElementName = "PreferInternalDNS")]
        public string PreferInternalDNS { get; set; }

        [XmlElement(ElementName = "PreferExternalDNS")]
        public string PreferExternalDNS { get; set; }

        [XmlElement(ElementName = "StartTunnelPreLogon")]
        public string StartTunnelPreLogon { get; set; }

        [XmlElement(ElementName = "TcpConnectTimeOut")]
        public string TcpConnectTimeOut { get; set; }

        [XmlElement(ElementName = "ClearBindCache")]
        public string ClearBindCache { get; set; }

        [XmlElement(ElementName = "UseDnsCache")]
        public string UseDnsCache { get; set; }

        [XmlElement(ElementName = "NetworkInfoPollTime")]
        public string NetworkInfoPollTime { get; set; }

        [XmlElement(ElementName = "DumpDnsCache")]
        public string DumpDnsCache { get; set; }

        [XmlElement(ElementName = "ConfigIPv6Stack")]
        public string ConfigIPv6Stack { get; set; }

        [XmlElement(ElementName = "UseCacheForReauth")]
        public string UseCacheForReauth { get; set; }

        [XmlElement(ElementName = "EnableRapidDtr")]
        public string EnableRapidDtr { get; set; }

        [XmlElement(ElementName = "EnableDesktopNotification")]
        public string EnableDesktopNotification { get; set; }

        [XmlElement(ElementName = "DisableParseSamlIdpUrl")]
        public string DisableParseSamlIdpUrl { get; set; }

        [XmlElement(ElementName = "EnableAwcmService")]
        public string EnableAwcmService { get; set; }

        [XmlElement(ElementName = "IgnoreRsaePssSignature")]
        public string IgnoreRsaePssSignature { get; set; }

        [XmlElement(ElementName = "UseLiteDb")]
        public string UseLiteDb { get; set; }

        [XmlElement(ElementName = "TunnelLockdown")]
        public string TunnelLockdown { get; set; }

        [XmlElement(ElementName = "UseAce")]
        public string UseAce { get; set; }

        [XmlElement(ElementName = "HideAccessPane")]
        public string HideAccessPane { get; set; }

        /// <summary>
        /// XmlSerializer reads and writes VpnMode because it has both a getter and a setter.
        /// IsTunVpnMode has only a getter, so XmlSerializer leaves it out of the XML.
        /// </summary>
        [XmlElement(ElementName = "VpnMode")]
        public string VpnMode
        {
            get; set;
        }

        public bool IsTunVpnMode
        {
            get
            {                   
                // The null-conditional operator sends a missing VpnMode element to the default
                // branch, which returns true. ToLower makes the match ignore case: "FILTER"
                // becomes "filter" and returns false, "Tun" returns true, and any unrecognised
                // value such as "tap" also returns true. This mirrors Configuration.IsTunVpnMode,
                // but reads the deserialized XML value instead of the shared settings table.
                switch (VpnMode?.ToLower())
                {
                    case "tun":
                        return true;
                    case "filter":
                        return false;
                    default:
                        return true;
                }
            }
        }
    }
}
