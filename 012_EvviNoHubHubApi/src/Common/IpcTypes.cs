namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// The kind of an IpcEntity request. It travels as its number in JSON, so the values are
    /// fixed.
    /// </summary>
    public enum IpcTypes
    {
        None = 0,
        HubClientSettingsRequest = 1,
        DeviceSystemIpc = 2,
    }
}
