using EvviNo.Hub.HubApi.Common.Extensions;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using Google.Protobuf;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Code that communicates with the background service to get the client setting values.
    /// </summary>
    /// <seealso cref="EvviNo.Hub.HubApi.Common.IClientSetup" />
    public class ClientSetup : IClientSetup
    {
        /// <summary>
        /// The agent pipe name
        /// </summary>
        private const string AgentPipeName = "TaskSchedulerIpcProcessor";

        /// <summary>
        /// The ipc helper
        /// </summary>
        private readonly IIpcHelperLite ipcHelperLite;

        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger<ClientSetup> logger;

        /// <summary>
        /// Gets or sets the name of the pipe.
        /// </summary>
        /// <value>
        /// The name of the pipe.
        /// </value>
        public string PipeName { get; set; } = AgentPipeName;

        /// <summary>Gets or sets a value indicating whether [verify win32 agent running].</summary>
        /// <value>
        /// <c>true</c> if [verify win32 agent running]; otherwise, <c>false</c>.
        /// </value>
        public bool VerifyWin32AgentRunning { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientSetup" /> class.
        /// </summary>
        /// <param name="ipcHelperLite">The ipc helper lite.</param>
        /// <param name="logger">The logger.</param>
        public ClientSetup(IIpcHelperLite ipcHelperLite, ILogger<ClientSetup> logger)
        {
            this.ipcHelperLite = ipcHelperLite;
            this.logger = logger;
        }

        /// <summary>
        /// Requests the settings.
        /// </summary>
        /// <param name="settingsRequest">The settings request.</param>
        /// <returns></returns>
        public bool RequestSettings(ClientSettingsRequest settingsRequest)
        {
            try
            {
                // The request is built inside the try so a failure while serializing the settings
                // is logged and reported as false rather than thrown.
                var request = this.RequestSettingsCommonSetup(settingsRequest);
                // Waits up to 20000 on the agent pipe, which defaults to the same name as
                // SystemIpcServerName; PipeName can be reassigned to target another server.
                var responseEntity = this.ipcHelperLite.SendIpcMessage<IpcResponse>(PipeName, request, 20000, true);

                // A null reply or a reply that is not the text "True" or "False" leads to false,
                // either directly or through the catch below.
                return RequestSettingsCommonResult(responseEntity);
            }
            catch (Exception e)
            {
                // Any failure, including a timeout or a malformed reply, is logged and turned into
                // false so callers never see an exception.
                logger.LogError(e, "Communication Setting request failed.");
            }

            return false;
        }

        /// <summary>
        /// Requests the settings asynchronously.
        /// </summary>
        /// <param name="settingsRequest">The settings request.</param>
        /// <param name="cancellation">The cancellation.</param>
        /// <returns></returns>
        public async Task<bool> RequestSettingsAsync(ClientSettingsRequest settingsRequest, CancellationToken cancellation)
        {
            try
            {
                var request = this.RequestSettingsCommonSetup(settingsRequest);
                // Same timeout and flag as the synchronous call; the cancellation token lets the
                // caller stop waiting early.
                var responseEntity = await this.ipcHelperLite.SendIpcMessageAsync<IpcResponse>(PipeName, request, cancellation, 20000, true);

                return this.RequestSettingsCommonResult(responseEntity);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Communication Setting request failed.");
            }

            return false;
        }

        /// <summary>
        /// Sends an arbitrary request whose type is chosen by name; returns the default of
        /// T_ResponseType on a null reply, a failed conversion or any exception.
        /// </summary>
        public async Task<T_ResponseType> SendIpcRequestAsync<T_ResponseType>(string name, string data, CancellationToken cancellation)
        {
            try
            {
                // A name that does not match an IpcTypes member becomes IpcTypes.None, matched
                // ignoring case, so a misspelled name still sends a request rather than failing
                // here.
                var request = new IpcEntity
                {
                    IpcTypes = name.ToEnum<IpcTypes>(IpcTypes.None, true),
                    RequestObject = data
                };

                // ConfigureAwait(false) keeps the continuation off the caller's synchronization
                // context, so a UI thread blocking on this task does not deadlock.
                var responseEntity = await this.ipcHelperLite.SendIpcMessageAsync<IpcResponse>(PipeName, request, cancellation, 20000, true).ConfigureAwait(false);
                if (responseEntity == null)
                {
                    logger.LogWarning("Response is null for request {messageType}", request.IpcTypes);
                    return default(T_ResponseType);
                }

                // When conversion fails, castedValue is returned anyway, so callers cannot tell a
                // failed conversion from a genuine default value.
                bool isConverted = responseEntity.Response.TryConvert<T_ResponseType>(out var castedValue);
                if (!isConverted)
                {
                    logger.LogError("Failed to convert response to type: {responseType}", typeof(T_ResponseType).Name);
                }
                return castedValue;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Communication Setting request failed.");
            }
            return default(T_ResponseType);
        }

        /// <summary>
        /// Requests the settings common setup.
        /// </summary>
        /// <param name="settingsRequest">The settings request.</param>
        /// <returns></returns>
        private IpcEntity RequestSettingsCommonSetup(ClientSettingsRequest settingsRequest)
        {
            logger.LogInformation("Processing Communication Setting.");

            // The protobuf settings are sent as Base64 text because RequestObject travels as a
            // string field of the request.
            return new IpcEntity
            {
                IpcTypes = IpcTypes.HubClientSettingsRequest,
                RequestObject = Convert.ToBase64String(settingsRequest.ToByteArray()),
            };
        }

        /// <summary>
        /// Requests the settings common result.
        /// </summary>
        /// <param name="responseEntity">The response entity.</param>
        /// <returns></returns>
        private bool RequestSettingsCommonResult(IpcResponse responseEntity)
        {
            // Convert.ToBoolean on a string accepts only "True" or "False" in any case; null gives
            // false, and any other text throws FormatException, which the callers' catch blocks
            // turn into false.
            var result = Convert.ToBoolean(responseEntity?.Response?.ToString());
            logger.LogInformation("Communication setting request returned: {result}", result);
            return result;
        }
    }
}
