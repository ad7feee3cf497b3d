/*
 * Protobuf enum for the kind of secret a BitLocker prompt asks for: a PIN, a passphrase or an
 * enhanced PIN.
 */
#pragma warning disable 1591, 0612, 3021
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.HubApi
{
    // ReSharper disable InconsistentNaming
    public enum BitlockerPromptCommunicationType {
        /// <summary>
        /// Zero value, so an unset field reads as Pin.
        /// </summary>
        [pbr::OriginalName("BITLOCKER_PROMPT_COMMUNICATION_TYPE_PIN")] Pin = 0,
        [pbr::OriginalName("BITLOCKER_PROMPT_COMMUNICATION_TYPE_PASSPHRASE")] Passphrase = 1,
        [pbr::OriginalName("BITLOCKER_PROMPT_COMMUNICATION_TYPE_ENHANCED_PIN")] EnhancedPin = 2,
    }

}

#pragma warning restore 1591, 0612, 3021
