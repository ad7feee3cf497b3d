/*
 * Mutable data holder pairing a server URL, group and user name with a last-update timestamp.
 */
using System;

namespace TunnelClient.Storage
{
    public class UIEnrollmentInfo
    {
        public String ServerUrl { get; set; }
        public string GroupId { get; set; }
        public string UserName { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
