/*
 * Protobuf enum naming where an event came from; unlike the other enums here, its proto names
 * carry no type-name prefix.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    public enum EventSource {
        [pbr::OriginalName("EVT_DSM")] EvtDsm = 0,
        [pbr::OriginalName("EVT_HUB")] EvtHub = 1,
        [pbr::OriginalName("EVT_SFD")] EvtSfd = 2,
        [pbr::OriginalName("EVT_WF")] EvtWf = 3,
    }

}

#pragma warning restore 1591, 0612, 3021
