using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Ipc response message
    /// </summary>
    [ComVisible(false)]
    public class IpcResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IpcResponse"/> class.
        /// </summary>
        public IpcResponse()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IpcResponse"/> class.
        /// </summary>
        /// <param name="isFailed">IPC pipe failed.</param>
        /// <param name="response">Request response</param>
        [JsonConstructor]
        public IpcResponse(bool isFailed, object response = null)
        {
            // IsFailed is settable only here, so a failure flag is fixed when the response is
            // created.
            this.IsFailed = isFailed;
            // Response stays null unless given; readers must handle a null response.
            this.Response = response;
        }

        /// <summary>
        /// Gets a value indicating whether [is failed].
        /// </summary>
        public bool IsFailed { get; }

        /// <summary>
        /// Gets or sets a value indicating whether [is cancelled].
        /// </summary>
        public bool IsCancelled { get; set; }

        /// <summary>
        /// Gets or sets the response objects.
        /// </summary>
        public object Response { get; set; }
    }
}
