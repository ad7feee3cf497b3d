/*
 * Protobuf enum for the first detection step: started, failed or succeeded, numbered as in
 * FinalDetectionState.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    // ReSharper disable InconsistentNaming
    public enum FirstDetectionState {
        /// <summary>
        /// Zero value, so an unset field reads as Started.
        /// </summary>
        [pbr::OriginalName("FIRST_DETECTION_STATE_STARTED")] Started = 0,
        [pbr::OriginalName("FIRST_DETECTION_STATE_FAILED")] Failed = 1,
        [pbr::OriginalName("FIRST_DETECTION_STATE_SUCCEEDED")] Succeeded = 2,
    }

}

#pragma warning restore 1591, 0612, 3021
