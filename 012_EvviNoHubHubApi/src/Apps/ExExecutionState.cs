/*
 * Protobuf enum for the phase an execution has reached, ordered begin, transition, final
 * transition, end.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    // ReSharper disable InconsistentNaming
    public enum ExExecutionState {
        /// <summary>
        /// None is zero, so an unset field reads as None rather than Begin.
        /// </summary>
        [pbr::OriginalName("EX_EXECUTION_STATE_NONE")] None = 0,
        [pbr::OriginalName("EX_EXECUTION_STATE_BEGIN")] Begin = 1,
        [pbr::OriginalName("EX_EXECUTION_STATE_TRANSITION")] Transition = 2,
        [pbr::OriginalName("EX_EXECUTION_STATE_FINAL_TRANSITION")] FinalTransition = 3,
        [pbr::OriginalName("EX_EXECUTION_STATE_END")] End = 4,
    }

}

#pragma warning restore 1591, 0612, 3021
