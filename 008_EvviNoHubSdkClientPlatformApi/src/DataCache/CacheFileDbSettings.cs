namespace EvviNo.Hub.Sdk.ClientPlatform.Api.DataCache
{
    /// <summary>
    /// Represents a single Sqlite database file to store cache info
    /// </summary>
    public class CacheFileDbSettings : ICacheFileDbSettings
    {
        /// <summary>
        /// The database filename to store cache info.
        /// </summary>
        public string DbFile { get; set; }

        /// <summary>
        /// If the database should be encrypted.
        /// If null, the database will not be encrypted.
        /// </summary>
        public string DbPassword { get; set; }

        /// <summary>
        /// By keeping the connection open, SQLite shared memory can be used
        /// to greatly increase performance when running in the same process.
        /// This setting should be changed to false if othe processes need
        /// to access the database, otherwise obtuse disk locked errors
        /// can be seen.
        /// </summary>
        public bool KeepOpen { get; set; }
    }
}
