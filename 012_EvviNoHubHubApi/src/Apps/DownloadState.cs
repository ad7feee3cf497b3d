/*
 * Protobuf enum for the state of a download, with one waiting state for a retry and another for
 * the network.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    // ReSharper disable InconsistentNaming
    public enum DownloadState {
        /// <summary>
        /// Zero value, so an unset field reads as Downloading.
        /// </summary>
        [pbr::OriginalName("DOWNLOAD_STATE_DOWNLOADING")] Downloading = 0,
        [pbr::OriginalName("DOWNLOAD_STATE_FAILED")] Failed = 1,
        [pbr::OriginalName("DOWNLOAD_STATE_SUCCEEDED")] Succeeded = 2,
        [pbr::OriginalName("DOWNLOAD_STATE_PENDING_RETRY")] PendingRetry = 3,
        [pbr::OriginalName("DOWNLOAD_STATE_PENDING_NETWORK")] PendingNetwork = 4,
    }

}

#pragma warning restore 1591, 0612, 3021
