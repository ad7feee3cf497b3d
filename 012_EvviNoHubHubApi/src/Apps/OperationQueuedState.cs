/*
 * Protobuf enum with two states for a queued operation, not started and deployment aborted.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    // ReSharper disable InconsistentNaming
    public enum OperationQueuedState {
        /// <summary>
        /// Zero value, so an unset field reads as NotStarted.
        /// </summary>
        [pbr::OriginalName("OPERATION_QUEUED_STATE_NOT_STARTED")] NotStarted = 0,
        [pbr::OriginalName("OPERATION_QUEUED_STATE_DEPLOYMENT_ABORTED")] DeploymentAborted = 1,
    }

}

#pragma warning restore 1591, 0612, 3021
