/*
 * Record of one stored tunnel configuration for a device: the raw configuration JSON, tunnel mode
 * and user-profile flags, device and server identity, configuration, profile and organization
 * UUIDs, an active flag and timestamps. It is declared in TunnelClient.Entity.LiteDb, whose casing
 * differs from the sibling records' TunnelClient.Entity.LiteDB, so code using it must import that
 * exact namespace.
 */
#region Usings

using System;

#endregion

namespace TunnelClient.Entity.LiteDb
{
    public class TunnelConfigurationEntity
    {
        public int Id { get; set; }

        #region Tunnel Configuration

        /// <summary>
        /// Holds the whole configuration as one JSON string, which ToString prints in full.
        /// </summary>
        public string TunnelConfigJson { get; set; }

        #endregion


        #region Tunnel Payload Configuration

        public string TunnelMode { get; set; }

        public bool UserProfile { get; set; }

        #endregion

        #region Device Information

        /// <summary>
        ///     Friendly Name of the device
        /// </summary>
        public string FriendlyName { get; set; }

        public string DeviceUdid
        {
            get; set;
        }

        public string Server { get; set; }

        #endregion

        #region Tunnel Configuration Information

        /// <summary>
        ///     Configuration UUID
        /// </summary>
        public string ConfigUuid { get; set; }

        public string ProfileUuid { get; set; }

        /// <summary>
        ///     Configuration Organization UUID
        /// </summary>
        public string OgUuid { get; set; }

        public bool IsActive { get; set; }
        public bool UserProfileEnabled { get; set; }

        #endregion

        #region Date

        public DateTime CreatedOn { get; set; }

        public DateTime UpdateOn { get; set; }

        #endregion

        #region Write to string

        /// <summary>
        /// Prints one field per line with Environment.NewLine, following the format indices rather
        /// than declaration order; Id and IsActive are omitted.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Server: {0}" + Environment.NewLine + "ConfigUuid: {1}" + Environment.NewLine + "OgUuid: {2}" + Environment.NewLine + "DeviceUdid: {3}" + Environment.NewLine + "FriendlyName: {4}" + Environment.NewLine + "TunnelMode: {5}" + Environment.NewLine + "TunnelConfigJson: {6}" + Environment.NewLine + "CreatedOn: {7}" + Environment.NewLine + "UpdateOn: {8}" + Environment.NewLine + "ProfileUuid: {9}" + Environment.NewLine + "UserProfile: {10}" + Environment.NewLine + "UserProfileEnabled: {11}",
                Server,
                ConfigUuid,
                OgUuid,
                DeviceUdid,
                FriendlyName,
                TunnelMode,
                TunnelConfigJson,
                CreatedOn,
                UpdateOn,
                ProfileUuid,
                UserProfile,
                UserProfileEnabled);
        }

        #endregion
    }
}
