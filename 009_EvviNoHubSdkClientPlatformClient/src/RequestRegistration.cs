/*
 * Each constructor passes default as the base handler, then sets Handler to a lambda that calls
 * the typed delegate with the message Id, and the Name where the shape takes it. The lambda then
 * turns the result into a HubResponse through ToResponse.
 */
using System.Threading.Tasks;

using EvviNo.Hub.Sdk.ClientPlatform.Api;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	/// <summary>
	/// Counterpart of MessageRegistration&lt;_RequestType, _ResponseType&gt; for requests that
	/// carry no content: four delegate shapes, with or without the request name and with or
	/// without an explicit status. The value-only shapes answer Success.
	/// </summary>
	public class RequestRegistration<_ResponseType> : MessageRegistration<HubRequestHandler>
	{
		public delegate Task<(MessageStatus status, _ResponseType response)> TypedMessageHandler(
			string messageId,
			string requestName);
		public delegate Task<(MessageStatus status, _ResponseType response)> TypedMessageHandler2(
			string messageId);
		public delegate Task<_ResponseType> TypedMessageHandler3(
			string messageId,
			string requestName);
		public delegate Task<_ResponseType> TypedMessageHandler4(
			string messageId);

		public RequestRegistration(IClientPlugin plugin, string nameMask, TypedMessageHandler handler,
			NotifyType notify = NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, default, notify, adminHandler, adminPublisher)
		{
			// This shape and TypedMessageHandler2 pass the delegate's own status through to the
			// response unchanged.
			Handler = async message => ToResponse(message, await handler(message.Id, message.Name).ConfigureAwait(false));
		}
		public RequestRegistration(IClientPlugin plugin, string nameMask, TypedMessageHandler2 handler,
			NotifyType notify = NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, default, notify, adminHandler, adminPublisher)
		{
			Handler = async message => ToResponse(message, await handler(message.Id).ConfigureAwait(false));
		}
		public RequestRegistration(IClientPlugin plugin, string nameMask, TypedMessageHandler3 handler,
			NotifyType notify = NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, default, notify, adminHandler, adminPublisher)
		{
			// The value is paired with MessageStatus.Success, so the status is always Success when
			// the delegate returns.
			Handler = async message => ToResponse(message, (MessageStatus.Success, await handler(message.Id, message.Name).ConfigureAwait(false)));
		}
		public RequestRegistration(IClientPlugin plugin, string nameMask, TypedMessageHandler4 handler,
			NotifyType notify = NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, default, notify, adminHandler, adminPublisher)
		{
			Handler = async message => ToResponse(message, (MessageStatus.Success, await handler(message.Id).ConfigureAwait(false)));
		}

		/// <summary>
		/// Copies the message Id so the response matches its request. For example, a handler
		/// returning (NotProcessed, null) gives a response with status NotProcessed and no Content.
		/// </summary>
		private static HubResponse ToResponse(HubMessage message, (MessageStatus status, _ResponseType response) result)
		{
			var response = new HubResponse
			{
				Id = message.Id,
				Status = result.status
			};
			// For a value-type _ResponseType this is always true, so even a default value such as
			// zero is sent as Content.
			if (result.response != null)
			{
				response.Content = result.response.ToHubData();
			}
			return response;
		}
	}
}
