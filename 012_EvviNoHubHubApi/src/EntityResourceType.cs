/*
 * Protobuf enum for the kind of resource an entity is, with six kinds from apps to sensors.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi
{
    // ReSharper disable InconsistentNaming
    public enum EntityResourceType {
        /// <summary>
        /// Unknown is zero, so an unset field reads as Unknown.
        /// </summary>
        [pbr::OriginalName("ENTITY_RESOURCE_TYPE_UNKNOWN")] Unknown = 0,
        [pbr::OriginalName("ENTITY_RESOURCE_TYPE_APPS")] Apps = 1,
        [pbr::OriginalName("ENTITY_RESOURCE_TYPE_WORKFLOWS")] Workflows = 2,
        [pbr::OriginalName("ENTITY_RESOURCE_TYPE_PROFILES")] Profiles = 3,
        [pbr::OriginalName("ENTITY_RESOURCE_TYPE_TIME_WINDOW")] TimeWindow = 4,
        [pbr::OriginalName("ENTITY_RESOURCE_TYPE_SCRIPTS")] Scripts = 5,
        /// <summary>
        /// Values 1 to 6 are what goes on the wire, so reordering them changes how stored messages
        /// decode.
        /// </summary>
        [pbr::OriginalName("ENTITY_RESOURCE_TYPE_SENSORS")] Sensors = 6,
    }

}

#pragma warning restore 1591, 0612, 3021
