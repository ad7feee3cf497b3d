namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Generic (pipe) communication request class
    /// </summary>
    public class IpcEntity
    {
        /// <summary>
        /// message IpcTypes
        /// </summary>
        public IpcTypes IpcTypes { get; set; }

        /// <summary>
        /// Serialized JSON object of the IPC request
        /// </summary>
        public object RequestObject { get; set; }

        /// <summary>
        /// Execute this service under admin account.
        /// </summary>
        public bool RunAsAdmin { get; set; }
    }
}
