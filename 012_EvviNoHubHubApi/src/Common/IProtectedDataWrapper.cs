namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Protects and unprotects data, in the current-user scope unless told otherwise.
    /// </summary>
    public interface IProtectedDataWrapper
    {
        bool ProtectedDataDisabled { get; }

        byte[] Protect(byte[] userData, byte[] optionalEntropy = null, bool isCurrentUserScope = true);

        byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy = null, bool isCurrentUserScope = true);
    }
}
