/*
 * Plain data shapes for payload messaging entries and their key/value properties, plus the signing
 * subject attached to each payload application.
 */
#region Usings

using System.Collections.Generic;

#endregion

namespace TunnelClient.Entity.Config
{
    public class MessageDetails
    {
        public string type { get; set; }
        public List<MessageProperties> properties { get; set; }
    }

    public class MessageProperties
    {
        public string key { get; set; }
        public string value { get; set; }
    }

    public class SigningInfo
    {
        public string subject_name { get; set; }
    }
}
