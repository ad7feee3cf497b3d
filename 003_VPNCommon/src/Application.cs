/*
 * XML-serializable models for an Applications element that holds repeated Application children.
 * Each Application keeps its Type and FriendlyName attributes, an optional SigningInfo child
 * element, and its inner text in Text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VPNCommon
{
    [Serializable]
    [XmlRoot(ElementName = "Application")]
    public class Application
    {
        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }
        [XmlAttribute(AttributeName = "FriendlyName")]
        public string FriendlyName { get; set; }
        [XmlElement(ElementName = "SigningInfo")]
        public SigningInfo SigningInfo { get; set; }
        [XmlText]
        public string Text { get; set; }
    }

    [Serializable]
    [XmlRoot(ElementName = "Applications")]
    public class Applications
    {
        /// <summary>
        /// Each repeated Application element directly under the root becomes one list entry, with
        /// no wrapping list element.
        /// </summary>
        [XmlElement(ElementName = "Application")]
        public List<Application> ApplicationList { get; set; }
    }
}
