/*
 * Protobuf enum naming the inter-process channel used: gRPC, app services or named pipes.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi
{
    // ReSharper disable InconsistentNaming
    public enum IpcProtocol {
        /// <summary>
        /// Grpc is zero, so an unset field reads as Grpc.
        /// </summary>
        [pbr::OriginalName("IPC_PROTOCOL_GRPC")] Grpc = 0,
        [pbr::OriginalName("IPC_PROTOCOL_APP_SERVICES")] AppServices = 1,
        [pbr::OriginalName("IPC_PROTOCOL_NAMED_PIPES")] NamedPipes = 2,
    }

}

#pragma warning restore 1591, 0612, 3021
