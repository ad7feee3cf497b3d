/*
 * Protobuf enum for an operation's state, listed as unstarted, suspended and running, then aborted
 * and completed.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    // ReSharper disable InconsistentNaming
    public enum OperationStateType {
        /// <summary>
        /// None is zero and separate from Unstarted, so an unset field reads as None, never as
        /// Unstarted.
        /// </summary>
        [pbr::OriginalName("OPERATION_STATE_TYPE_NONE")] None = 0,
        [pbr::OriginalName("OPERATION_STATE_TYPE_UNSTARTED")] Unstarted = 1,
        [pbr::OriginalName("OPERATION_STATE_TYPE_SUSPENDED")] Suspended = 2,
        [pbr::OriginalName("OPERATION_STATE_TYPE_RUNNING")] Running = 3,
        [pbr::OriginalName("OPERATION_STATE_TYPE_ABORTED")] Aborted = 4,
        [pbr::OriginalName("OPERATION_STATE_TYPE_COMPLETED")] Completed = 5,
    }

}

#pragma warning restore 1591, 0612, 3021
