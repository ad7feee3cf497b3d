/*
 * Record of a single key/value setting tied to a device, a tunnel configuration and a profile,
 * with creation and update timestamps.
 */
#region Usings

using System;

#endregion

namespace TunnelClient.Entity.LiteDB
{
    public class LookupConfigurationEntity
    {
        public int Id { get; set; }

        public string DeviceUdid { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        public string TunnConfigUuid { get; set; }

        public string ProfileUuid { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime UpdateOn { get; set; }

        #region Write to string

        /// <summary>
        /// Prints one field per line using Environment.NewLine and leaves out Id and DeviceUdid;
        /// dates use the current culture's format.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Key: {0}" + Environment.NewLine + "Value: {1}" + Environment.NewLine + "ProfileUuid: {2}" + Environment.NewLine + "TunnConfigUuid: {3}" + Environment.NewLine + "CreatedOn: {4}" + Environment.NewLine + "UpdateOn: {5}",
                Key,
                Value,
                ProfileUuid,
                TunnConfigUuid,
                CreatedOn,
                UpdateOn);
        }

        #endregion
    }
}
