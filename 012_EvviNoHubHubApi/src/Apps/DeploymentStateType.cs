/*
 * Protobuf enum for the overall state of a deployment: queued, failed, succeeded or suspended.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    // ReSharper disable InconsistentNaming
    public enum DeploymentStateType {
        /// <summary>
        /// None is the zero value, so a message that leaves this field unset reads as None rather
        /// than as one of the four states.
        /// </summary>
        [pbr::OriginalName("DEPLOYMENT_STATE_TYPE_NONE")] None = 0,
        [pbr::OriginalName("DEPLOYMENT_STATE_TYPE_QUEUED")] Queued = 1,
        [pbr::OriginalName("DEPLOYMENT_STATE_TYPE_FAILED")] Failed = 2,
        [pbr::OriginalName("DEPLOYMENT_STATE_TYPE_SUCCEEDED")] Succeeded = 3,
        [pbr::OriginalName("DEPLOYMENT_STATE_TYPE_SUSPENDED")] Suspended = 4,
    }

}

#pragma warning restore 1591, 0612, 3021
