/*
 * XML shapes of the recent-activity list that the UI receives; each item carries time,
 * application, tunnel and destination as plain strings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VPNCommon
{
    /// <summary>
    /// Recent tunnelled connections, passed by value to the UI; the list is never null.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "RecentActivity")]
    public class RecentActivity
    {
        public RecentActivity()
        {
            RecentActivityList = new List<RecentActivityItem>();
        }

        /// <summary>
        /// On a list, XmlElement writes each entry as its own RecentActivityItem element directly
        /// under the root, with no wrapper element.
        /// </summary>
        [XmlElement(ElementName = "RecentActivityItem")]
        public List<RecentActivityItem> RecentActivityList { get; set; }
    }

    [Serializable]
    [XmlRoot(ElementName = "RecentActivityItem")]
    public class RecentActivityItem
    {
        [XmlElement(ElementName = "Time")]
        public string Time { get; set; }
        [XmlElement(ElementName = "Application")]
        public string Application { get; set; }
        [XmlElement(ElementName = "Tunnel")]
        public string Tunnel { get; set; }
        [XmlElement(ElementName = "Destination")]
        public string Destination { get; set; }
    }
}
