/*
 * Protects and unprotects bytes with Windows DPAPI through ProtectedData. The scope is the current
 * user by default, or the local machine when isCurrentUserScope is false.
 */
using System.Security;
using System.Security.Cryptography;


namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Implements protection operations by wrapping ProtectedData class.
    /// </summary>
    public class ProtectedDataWrapper : IProtectedDataWrapper
    {
        public bool ProtectedDataDisabled => false;

        [SecuritySafeCritical]
        public byte[] Protect(byte[] userData, byte[] optionalEntropy = null, bool isCurrentUserScope = true)
        {
            var scope = (isCurrentUserScope ? DataProtectionScope.CurrentUser : DataProtectionScope.LocalMachine);
            return ProtectedData.Protect(userData, optionalEntropy, scope);
        }

        [SecuritySafeCritical]
        public byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy = null, bool isCurrentUserScope = true)
        {
            // Unprotect needs the same scope and entropy that were used with Protect; otherwise
            // ProtectedData throws CryptographicException.
            var scope = (isCurrentUserScope ? DataProtectionScope.CurrentUser : DataProtectionScope.LocalMachine);
            return ProtectedData.Unprotect(encryptedData, optionalEntropy, scope);
        }
    }
}
