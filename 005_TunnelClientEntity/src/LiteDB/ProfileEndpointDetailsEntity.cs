/*
 * Record describing a profile's tunnel configuration sync endpoint: its URL, friendly name,
 * profile UUID, whether it is the default tunnel profile, and timestamps.
 */
#region Usings

using System;

#endregion

namespace TunnelClient.Entity.LiteDB
{
    public class ProfileEndpointDetailsEntity
    {
        public int Id { get; set; }

        public string TunnelConfigurationSyncEndpointUrl { get; set; }

        public string FriendlyName { get; set; }

        public string ProfileUuid { get; set; }

        public bool IsDefaultTunnelProfile { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime UpdateOn { get; set; }

        #region Write to string

        /// <summary>
        /// Prints one field per line using Environment.NewLine and omits Id; the flag prints as
        /// True or False and the dates use the current culture's format.
        /// </summary>
        public override string ToString()
        {
            return string.Format("TunnelConfigurationSyncEndpointUrl: {0}" + Environment.NewLine + "FriendlyName: {1}" + Environment.NewLine + "ProfileUuid: {2}" + Environment.NewLine + "IsDefaultTunnelProfile: {3}" + Environment.NewLine + "CreatedOn: {4}" + Environment.NewLine + "UpdateOn: {5}",
                TunnelConfigurationSyncEndpointUrl,
                FriendlyName,
                ProfileUuid,
                IsDefaultTunnelProfile,
                CreatedOn,
                UpdateOn);
        }

        #endregion
    }
}
