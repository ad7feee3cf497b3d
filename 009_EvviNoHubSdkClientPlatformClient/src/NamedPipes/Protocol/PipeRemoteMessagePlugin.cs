/*
 * Registers a named-pipe message plugin that builds a PipeMessageHandler from itself and its
 * Client, and defines ResponseRecord, which holds a wait handle, a creation time and an initially
 * empty response slot.
 */
using System;
using Microsoft.Extensions.Logging;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.Client.Core;
using System.IO.Pipes;
using System.Collections.Concurrent;
using Google.Protobuf;
using System.Threading;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client.NamedPipes.Protocol
{
    public class PipeRemoteMessagePlugin : RemoteMessagePluginBase, IPipeMessageHandler
    {
        public string Name => "PipeMessageHandler";
        public IpcProtocol Protocol => IpcProtocol.NamedPipe;
        protected override IRemoteMessageHandler CreateHandler() => new PipeMessageHandler(this, Client);
    }

    internal class ResponseRecord
    {
        /// <summary>
        /// Starts unsignaled, so a WaitOne on it blocks until Set is called.
        /// </summary>
        public ManualResetEvent ResponseEvent { get; } = new ManualResetEvent(false);
        public DateTime CreatedTime { get; } = DateTime.UtcNow;
        public HubMessageWrapper Response { get; set; } = null;
        /// <summary>
        /// DateTime.MinValue means no response time has been recorded yet.
        /// </summary>
        public DateTime ResponseTime { get; set; } = DateTime.MinValue;
    }
}
