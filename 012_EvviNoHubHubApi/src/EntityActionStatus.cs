/*
 * Protobuf enum for the progress of an action on an entity, from initialized through in progress
 * to processed or failed.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi
{
    // ReSharper disable InconsistentNaming
    public enum EntityActionStatus {
        /// <summary>
        /// Zero value, so an unset field reads as Initialized.
        /// </summary>
        [pbr::OriginalName("ENTITY_ACTION_STATUS_INITIALIZED")] Initialized = 0,
        [pbr::OriginalName("ENTITY_ACTION_STATUS_IN_PROGRESS")] InProgress = 1,
        [pbr::OriginalName("ENTITY_ACTION_STATUS_PROCESSED")] Processed = 2,
        [pbr::OriginalName("ENTITY_ACTION_STATUS_FAILED")] Failed = 3,
    }

}

#pragma warning restore 1591, 0612, 3021
