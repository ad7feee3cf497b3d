using System.Threading;
using System.Threading.Tasks;
using EvviNo.Hub.Sdk.ClientPlatform.Client.Core;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.NamedPipes;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client.NamedPipes.Protocol
{
	/// <summary>
	/// One run of the named-pipe connection loop: its pipe, and the reader and writer tasks that
	/// serve it. The connection ends when the pipe's cancellation is signalled.
	/// </summary>
	internal class PipeConnectionHandlerContext : ConnectionHandlerContextBase
	{
		public ClientPipe Pipe { get; set; }

		public string CurrentPipeName { get; set; }

		public Task ResponseHandlerTask { get; set; }

		public Task RequestsHandlerTask { get; set; }

		public override string ConnectionId { get; set; }

		public override CancellationTokenSource ConnectionCancellation => Pipe?.Cancellation;
	}
}
