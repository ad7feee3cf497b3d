/*
 * Runs an IpcHelperLite named-pipe server and an IpcHelperLite client against each other in one
 * process. Two requests go through, one sent asynchronously and one synchronously, and the test
 * checks that both reach the server's handler in order and that each gets back the handler's
 * answer. The handler answers the first request with success and the second with a failure. The
 * server loop is stopped through a cancellation token, and the results are checked only after the
 * server task ends.
 */
using EvviNo.Hub.HubApi.Common;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace TunnelClient.Tests
{
    public class IpcHelperLiteTests
    {
        [Fact]
        public async Task ClientAndPipeServerExchangeRequestsAndResponses()
        {
            // A new GUID keeps this pipe name from clashing with any other run or process.
            var pipeName = "IpcHelperLiteTests." + Guid.NewGuid().ToString("N");
            var logger = new CommonFileLogger("IpcHelperLiteTests.log", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "run", "logs"));
            var received = new List<IpcEntity>();
            using (var cancellation = new CancellationTokenSource())
            {
                // The server task starts here and is awaited only at the end. Its factory makes a
                // single-instance asynchronous byte-mode pipe, so clients are served one at a
                // time.
                var server = new IpcHelperLite(logger).RunPipeServer<IpcEntity, IpcResponse>(pipeName,
                    (name, helper) => Task.FromResult(new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous)),
                    (request, helper) =>
                    {
                        received.Add(request);
                        // The assertions below read IpcResponse(false, true) as not failed with a
                        // Response of true, and IpcResponse(true) as failed.
                        return Task.FromResult(received.Count == 1 ? new IpcResponse(false, true) : new IpcResponse(true));
                    },
                    false, cancellation.Token);

                // The first request is the one HmacHelper sends, the second one ClientSetup's.
                var client = new IpcHelperLite(logger);
                var settingsRequest = new ClientSettingsRequest { IncludeCerts = true, ProtocolType = IpcProtocol.NamedPipesProtocol, Location = "TunnelClient" };
                var first = await client.SendIpcMessageAsync<IpcResponse>(pipeName, new IpcEntity
                {
                    IpcTypes = IpcTypes.DeviceSystemIpc,
                    RequestObject = JsonConvert.SerializeObject(settingsRequest)
                }, cancellation.Token, 5000, true);
                // This is sent only after the first response has been awaited, so it is always
                // received[1].
                var second = client.SendIpcMessage<IpcResponse>(pipeName, new IpcEntity { IpcTypes = IpcTypes.HubClientSettingsRequest, RequestObject = "settings" }, 5000, false);
                cancellation.Cancel();
                // Mono's pipe server does not end a pending wait for a client on cancellation, so
                // a connection probe releases it.
                client.CheckConnection(pipeName);
                // Awaiting the server makes sure the handler has finished before the received list
                // is read.
                await server;

                Assert.False(first.IsFailed);
                Assert.Equal(true, first.Response);
                Assert.True(second.IsFailed);
                Assert.Equal(2, received.Count);
                Assert.Equal(IpcTypes.DeviceSystemIpc, received[0].IpcTypes);
                // The request object arrives as the JSON string that was sent, so it is
                // deserialized and compared with the original settings request.
                Assert.Equal(settingsRequest, JsonConvert.DeserializeObject<ClientSettingsRequest>((string)received[0].RequestObject));
                Assert.Equal(IpcTypes.HubClientSettingsRequest, received[1].IpcTypes);
                Assert.Equal("settings", received[1].RequestObject);
            }
        }
    }
}
