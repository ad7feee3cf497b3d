/*
 * Adapts one of four typed request callbacks to the untyped request handler slot and builds the
 * HubResponse from the result. The first two shapes return a status together with the response;
 * the last two return only the response and are treated as successful. Each constructor fills one
 * delegate field, passes default to the base and points Handler at OnBaseHandler, where the first
 * non-null field in declaration order is invoked and its result is encoded as content.
 */
using System;
using System.Threading.Tasks;

using EvviNo.Hub.Sdk.ClientPlatform.Api;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	public class MessageRegistration<_RequestType, _ResponseType> : MessageRegistration<HubRequestHandler>
	{
		public delegate Task<(MessageStatus status, _ResponseType response)> TypedMessageHandler(
			string messageId,
			string requestName,
			_RequestType requeste);
		public delegate Task<(MessageStatus status, _ResponseType response)> TypedMessageHandler2(
			string messageId,
			_RequestType request);
		public delegate Task<_ResponseType> TypedMessageHandler3(
			string messageId,
			string requestName,
			_RequestType request);
		public delegate Task<_ResponseType> TypedMessageHandler4(
			string messageId,
			_RequestType request);


		private readonly TypedMessageHandler _typedHandler;
		private readonly TypedMessageHandler2 _typedHandler2;
		private readonly TypedMessageHandler3 _typedHandler3;
		private readonly TypedMessageHandler4 _typedHandler4;

		public MessageRegistration(IMessageRegistration registration, TypedMessageHandler handler) :
			base(registration, default)
		{
			this._typedHandler = handler;
			Handler = OnBaseHandler;
		}
		public MessageRegistration(IClientPlugin plugin, Subscription subscription, TypedMessageHandler handler)
			: base(plugin, subscription, default)
		{
			this._typedHandler = handler;
			Handler = OnBaseHandler;
		}

		public MessageRegistration(IClientPlugin plugin, string nameMask, TypedMessageHandler handler,
			NotifyType notify = NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, default, notify, adminHandler, adminPublisher)
		{
			this._typedHandler = handler;
			Handler = OnBaseHandler;
		}
		public MessageRegistration(IClientPlugin plugin, string nameMask, TypedMessageHandler2 handler,
			NotifyType notify = NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, default, notify, adminHandler, adminPublisher)
		{
			this._typedHandler2 = handler;
			Handler = OnBaseHandler;
		}
		public MessageRegistration(IClientPlugin plugin, string nameMask, TypedMessageHandler3 handler,
			NotifyType notify = NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, default, notify, adminHandler, adminPublisher)
		{
			this._typedHandler3 = handler;
			Handler = OnBaseHandler;
		}
		public MessageRegistration(IClientPlugin plugin, string nameMask, TypedMessageHandler4 handler,
			NotifyType notify = NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, default, notify, adminHandler, adminPublisher)
		{
			this._typedHandler4 = handler;
			Handler = OnBaseHandler;
		}

		public async Task<HubResponse> OnBaseHandler(HubMessage message)
		{
			_RequestType data = message.Content.ExtractValue<_RequestType>();
			_ResponseType responseData = default;

			// The response carries the request's id and starts as NotProcessed, which is what the
			// sender gets when no delegate was supplied.
			HubResponse response = new HubResponse
			{
				Id = message.Id,
				Status = MessageStatus.NotProcessed
			};
			// The tuple shapes let the callback report failures itself; whatever status it returns
			// is used as is.
			if (_typedHandler != null)
			{
				(response.Status, responseData) = await _typedHandler.Invoke(message.Id, message.Name, data).ConfigureAwait(continueOnCapturedContext: false);
			}
			else if (_typedHandler2 != null)
			{
				(response.Status, responseData) = await _typedHandler2.Invoke(message.Id, data).ConfigureAwait(continueOnCapturedContext: false);
			}
			else if (_typedHandler3 != null)
			{
				// These shapes return no status, so a completed call counts as Success and a
				// thrown exception propagates out of OnBaseHandler.
				responseData = await _typedHandler3.Invoke(message.Id, message.Name, data).ConfigureAwait(continueOnCapturedContext: false);
				response.Status = MessageStatus.Success;
			}
			else if (_typedHandler4 != null)
			{
				responseData = await _typedHandler4.Invoke(message.Id, data).ConfigureAwait(continueOnCapturedContext: false);
				response.Status = MessageStatus.Success;
			}
			else
			{
				// Status stays NotProcessed here; only the error text is added.
				response.ErrorMessage = "Unsupported Handler Type";
			}
			// For a reference type a null result leaves Content unset; for a non-nullable value
			// type the check always passes, so an int handler returning 0 still sends 0 as
			// content.
			if (responseData != null)
			{
				response.Content = responseData.ToHubData();
			}
			return response;
		}
	}
}
