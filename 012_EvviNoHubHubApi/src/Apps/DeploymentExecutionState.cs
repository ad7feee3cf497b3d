/*
 * Protobuf enum for the state of a deployment execution: the started, failed, succeeded and retry
 * states, then four states in which execution waits or is deferred.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    // ReSharper disable InconsistentNaming
    public enum DeploymentExecutionState {
        /// <summary>
        /// Zero value, so an unset field reads as Started.
        /// </summary>
        [pbr::OriginalName("DEPLOYMENT_EXECUTION_STATE_STARTED")] Started = 0,
        [pbr::OriginalName("DEPLOYMENT_EXECUTION_STATE_FAILED")] Failed = 1,
        [pbr::OriginalName("DEPLOYMENT_EXECUTION_STATE_SUCCEEDED")] Succeeded = 2,
        [pbr::OriginalName("DEPLOYMENT_EXECUTION_STATE_PENDING_RETRY")] PendingRetry = 3,
        /// <summary>
        /// Values 4 to 7 have no counterpart in DependenciesState, which stops at PendingRetry.
        /// </summary>
        [pbr::OriginalName("DEPLOYMENT_EXECUTION_STATE_PENDING_USER_SESSION")] PendingUserSession = 4,
        [pbr::OriginalName("DEPLOYMENT_EXECUTION_STATE_PENDING_REBOOT")] PendingReboot = 5,
        [pbr::OriginalName("DEPLOYMENT_EXECUTION_STATE_DEPLOYMENT_DEFERRED")] DeploymentDeferred = 6,
        [pbr::OriginalName("DEPLOYMENT_EXECUTION_STATE_QUERY_EXEC_DEFERRAL")] QueryExecDeferral = 7,
    }

}

#pragma warning restore 1591, 0612, 3021
