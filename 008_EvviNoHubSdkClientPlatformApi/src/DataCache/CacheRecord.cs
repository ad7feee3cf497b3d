using System;

namespace EvviNo.Hub.Sdk.ClientPlatform.Api.DataCache
{
    /// <summary>
    /// Represents cacheable data
    /// </summary>
    public class CacheRecord 
    {
        /// <summary>
        /// The name of the cached record.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the hash of the <see cref="DataBytes"/> property.
        /// This hash should only be calculated once and then copied during save.
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// Gets the time the record was last modified.
        /// This is compared with other <see cref="CacheRecord"/> instances
        /// to resolve conflicts during merging.
        /// </summary>
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Gets a unique owner id generated when the <see cref="HubRequest"/>
        /// is initialized.
        /// This is not part of the record key so that a <see cref="HubRequest"/>
        /// from each report engine platform will not collide, and can effectively
        /// share the same database.  It is compared to decide what to load from
        /// cache during <see cref="ICacheProvider.InitializeDatabase"/>.
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// When a Hub report returns <see cref="HubResponse.data"/> as a string,
        /// <see cref="CacheRecord.DataBytes"/> will be a byte array containing
        /// that string converted to a byte array.
        /// This is more efficient to both serialize across the network and store
        /// in the cache, while it still offers the same ability to lazily
        /// parse the data, verify a checksum, and determine
        /// the proper format when looking at the data.
        /// </summary>
        public HubData Data { get; set; }

        /// <summary>
        /// When a Hub report returns <see cref="HubResponse.data"/> as a byte array,
        /// this property will contain/cache the binary.
        /// </summary>
        public byte[] DataBytes { get; set; }
    }
}
