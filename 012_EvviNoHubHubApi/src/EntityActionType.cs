/*
 * Protobuf enum for the action taken on an entity: install, remove, reinstall or upgrade.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi
{
    // ReSharper disable InconsistentNaming
    public enum EntityActionType {
        /// <summary>
        /// Unknown is zero, so an unset field reads as Unknown rather than as one of the four
        /// actions.
        /// </summary>
        [pbr::OriginalName("ENTITY_ACTION_TYPE_UNKNOWN")] Unknown = 0,
        [pbr::OriginalName("ENTITY_ACTION_TYPE_INSTALL")] Install = 1,
        [pbr::OriginalName("ENTITY_ACTION_TYPE_REMOVE")] Remove = 2,
        [pbr::OriginalName("ENTITY_ACTION_TYPE_RE_INSTALL")] ReInstall = 3,
        [pbr::OriginalName("ENTITY_ACTION_TYPE_UPGRADE")] Upgrade = 4,
    }

}

#pragma warning restore 1591, 0612, 3021
