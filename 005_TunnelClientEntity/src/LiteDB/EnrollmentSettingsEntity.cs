/*
 * Flat record of one device's enrollment settings (server, group, user and token fields) with an
 * integer Id and creation and update timestamps; it holds no logic and, unlike its sibling
 * records, keeps the default ToString.
 */
#region Usings

using System;

#endregion

namespace TunnelClient.Entity.LiteDB
{
    public class EnrollmentSettingsEntity
    {
        public int Id { get; set; }

        public string DeviceUdid { get; set; }

        public string ServerUrl { get; set; }

        public string GroupId { get; set; }

        public string EmailId { get; set; }

        public string AWHMACKey { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public string StatusCode { get; set; }

        public string AWAuthenticationToken { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime UpdateOn { get; set; }
    }
}
