/*
 * Protobuf enum for the state of a dependencies step; each OriginalName attribute holds the proto
 * name that Google.Protobuf writes and reads in JSON.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    // ReSharper disable InconsistentNaming
    public enum DependenciesState {
        /// <summary>
        /// Zero value, so an unset field reads as Started.
        /// </summary>
        [pbr::OriginalName("DEPENDENCIES_STATE_STARTED")] Started = 0,
        [pbr::OriginalName("DEPENDENCIES_STATE_FAILED")] Failed = 1,
        [pbr::OriginalName("DEPENDENCIES_STATE_SUCCEEDED")] Succeeded = 2,
        [pbr::OriginalName("DEPENDENCIES_STATE_PENDING_RETRY")] PendingRetry = 3,
    }

}

#pragma warning restore 1591, 0612, 3021
