/*
 * Protobuf enum with four outcomes for an execution deferral query: ignore, install, defer or
 * cancel.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    // ReSharper disable InconsistentNaming
    public enum QueryExecDeferralState {
        /// <summary>
        /// Ignore is zero, so an unset field reads as Ignore.
        /// </summary>
        [pbr::OriginalName("QUERY_EXEC_DEFERRAL_STATE_IGNORE")] Ignore = 0,
        [pbr::OriginalName("QUERY_EXEC_DEFERRAL_STATE_INSTALL")] Install = 1,
        [pbr::OriginalName("QUERY_EXEC_DEFERRAL_STATE_DEFER")] Defer = 2,
        [pbr::OriginalName("QUERY_EXEC_DEFERRAL_STATE_CANCEL")] Cancel = 3,
    }

}

#pragma warning restore 1591, 0612, 3021
