/*
 * Protobuf enum for the kind of operation: install, uninstall or detect.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    // ReSharper disable InconsistentNaming
    public enum OperationType {
        /// <summary>
        /// None is zero, so an unset field names no operation kind.
        /// </summary>
        [pbr::OriginalName("OPERATION_TYPE_NONE")] None = 0,
        [pbr::OriginalName("OPERATION_TYPE_INSTALL")] Install = 1,
        [pbr::OriginalName("OPERATION_TYPE_UNINSTALL")] Uninstall = 2,
        [pbr::OriginalName("OPERATION_TYPE_DETECT")] Detect = 3,
    }

}

#pragma warning restore 1591, 0612, 3021
