/*
 * Protobuf enum of reason codes, numbered without gaps from 0 in step order: first detection 1 to
 * 3, reference count 4, eligibility 5 to 9, download 10 to 13, cache 14 and 15, execution 16 to
 * 24, final detection 25 to 27. The numbers are what goes on the wire, so changing one makes
 * messages already written decode to a different member.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi.Apps
{
    // ReSharper disable InconsistentNaming
    public enum ExReasonCode {
        /// <summary>
        /// Zero value, so an unset field reads as None.
        /// </summary>
        [pbr::OriginalName("EX_REASON_CODE_NONE")] None = 0,
        /// <summary>
        /// Each group opens with a general code followed by more specific ones, as FirstDetection
        /// comes before its script and criteria variants.
        /// </summary>
        [pbr::OriginalName("EX_REASON_CODE_FIRST_DETECTION")] FirstDetection = 1,
        [pbr::OriginalName("EX_REASON_CODE_FIRST_DETECTION_SCRIPT")] FirstDetectionScript = 2,
        [pbr::OriginalName("EX_REASON_CODE_FIRST_DETECTION_CRITERIA")] FirstDetectionCriteria = 3,
        [pbr::OriginalName("EX_REASON_CODE_CHECK_REFERENCE_COUNT")] CheckReferenceCount = 4,
        [pbr::OriginalName("EX_REASON_CODE_ELIGIBILITY")] Eligibility = 5,
        [pbr::OriginalName("EX_REASON_CODE_ELIGIBILITY_RAM")] EligibilityRam = 6,
        [pbr::OriginalName("EX_REASON_CODE_ELIGIBILITY_BATTERY")] EligibilityBattery = 7,
        [pbr::OriginalName("EX_REASON_CODE_ELIGIBILITY_DISK")] EligibilityDisk = 8,
        [pbr::OriginalName("EX_REASON_CODE_ELIGIBILITY_CONTINGENCY")] EligibilityContingency = 9,
        /// <summary>
        /// Codes 11 to 13 name particular download methods under the general Download code 10.
        /// </summary>
        [pbr::OriginalName("EX_REASON_CODE_DOWNLOAD")] Download = 10,
        [pbr::OriginalName("EX_REASON_CODE_DOWNLOAD_BITS")] DownloadBits = 11,
        [pbr::OriginalName("EX_REASON_CODE_DOWNLOAD_ADAPTIVA")] DownloadAdaptiva = 12,
        [pbr::OriginalName("EX_REASON_CODE_DOWNLOAD_NOMAD")] DownloadNomad = 13,
        [pbr::OriginalName("EX_REASON_CODE_SANITIZE_CACHE")] SanitizeCache = 14,
        [pbr::OriginalName("EX_REASON_CODE_TRANSFORM_CACHE")] TransformCache = 15,
        /// <summary>
        /// Execution has the largest group, 16 to 24, ending with ExecOtherError.
        /// </summary>
        [pbr::OriginalName("EX_REASON_CODE_EXEC")] Exec = 16,
        [pbr::OriginalName("EX_REASON_CODE_EXEC_TIMED_OUT")] ExecTimedOut = 17,
        [pbr::OriginalName("EX_REASON_CODE_EXEC_DEFERRED")] ExecDeferred = 18,
        [pbr::OriginalName("EX_REASON_CODE_EXEC_UEM_DEFERRED")] ExecUemDeferred = 19,
        [pbr::OriginalName("EX_REASON_CODE_EXEC_REBOOT")] ExecReboot = 20,
        [pbr::OriginalName("EX_REASON_CODE_EXEC_MSI_ALREADY_RUN")] ExecMsiAlreadyRun = 21,
        [pbr::OriginalName("EX_REASON_CODE_EXEC_EXIT_CODE_MISMATCH")] ExecExitCodeMismatch = 22,
        [pbr::OriginalName("EX_REASON_CODE_EXEC_EXIT_CODE_IGNORED")] ExecExitCodeIgnored = 23,
        [pbr::OriginalName("EX_REASON_CODE_EXEC_OTHER_ERROR")] ExecOtherError = 24,
        [pbr::OriginalName("EX_REASON_CODE_FINAL_DETECTION")] FinalDetection = 25,
        [pbr::OriginalName("EX_REASON_CODE_FINAL_DETECTION_SCRIPT")] FinalDetectionScript = 26,
        [pbr::OriginalName("EX_REASON_CODE_FINAL_DETECTION_CRITERIA")] FinalDetectionCriteria = 27,
    }

}

#pragma warning restore 1591, 0612, 3021
