/*
 * Passes bytes through without protection: Protect and Unprotect return a copy of the input array
 * (null stays null), ignore entropy and scope, and ProtectedDataDisabled reports true.
 */
namespace EvviNo.Hub.HubApi.Common
{
    public class DebugProtectedDataWrapper : IProtectedDataWrapper
    {
        public byte[] Protect(byte[] userData, byte[] optionalEntropy = null, bool isCurrentUserScope = true)
        {
            return (byte[])userData?.Clone();
        }

        public byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy = null, bool isCurrentUserScope = true)
        {
            return (byte[])encryptedData?.Clone();
        }

        public bool ProtectedDataDisabled => true;
    }
}
