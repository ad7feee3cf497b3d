/*
 * Adapts one of three typed event callbacks to the untyped event handler slot: every constructor
 * stores its delegate in the matching field, passes default to the base and points Handler at
 * OnBaseHandler. On delivery the content is extracted as _RequestType, then the fields are tried
 * in declaration order and the first non-null one is invoked with id, name and data, with id and
 * data, or with the id alone.
 */
using System;
using System.Threading.Tasks;

using EvviNo.Hub.Sdk.ClientPlatform.Api;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	public class EventRegistration<_RequestType> : MessageRegistration<HubEventHandler>
	{
		public delegate Task TypedMessageHandler(
			string messageId,
			string nameMask,
			_RequestType request);
		public delegate Task TypedMessageHandler2(
			string messageId,
			_RequestType request);
		public delegate Task TypedMessageHandler3(
			string messageId);

		private readonly TypedMessageHandler _typedHandler;
		private readonly TypedMessageHandler2 _typedHandler2;
		private readonly TypedMessageHandler3 _typedHandler3;

		public EventRegistration(IMessageRegistration registration, TypedMessageHandler handler) :
			base(registration, default)
		{
			this._typedHandler = handler;
			Handler = OnBaseHandler;
		}
		public EventRegistration(IClientPlugin plugin, Subscription subscription, TypedMessageHandler handler)
			: base(plugin, subscription, default)
		{
			this._typedHandler = handler;
			Handler = OnBaseHandler;
		}

		/// <summary>
		/// Constructors taking a name mask also pass the notify mode and the admin handler and
		/// publisher requirements through to the subscription the base builds.
		/// </summary>
		public EventRegistration(IClientPlugin plugin, string nameMask, TypedMessageHandler handler, NotifyType notify =
			NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, default, notify, adminHandler, adminPublisher)
		{
			this._typedHandler = handler;
			Handler = OnBaseHandler;
		}
		public EventRegistration(IClientPlugin plugin, string nameMask, TypedMessageHandler2 handler, NotifyType notify =
			NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, default, notify, adminHandler, adminPublisher)
		{
			this._typedHandler2 = handler;
			Handler = OnBaseHandler;
		}
		public EventRegistration(IClientPlugin plugin, string nameMask, TypedMessageHandler3 handler, NotifyType notify =
			NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, default, notify, adminHandler, adminPublisher)
		{
			this._typedHandler3 = handler;
			Handler = OnBaseHandler;
		}

		public async Task OnBaseHandler(HubMessage message)
		{
			// Extraction runs before any delegate is chosen, so it happens even for the id-only
			// callback.
			_RequestType data = message.Content.ExtractValue<_RequestType>();

			if (_typedHandler != null)
			{
				// The nameMask argument receives the delivered message's name, not the mask given
				// at registration.
				await _typedHandler.Invoke(message.Id, message.Name, data).ConfigureAwait(continueOnCapturedContext: false);
			}
			else if (_typedHandler2 != null)
			{
				await _typedHandler2.Invoke(message.Id, data).ConfigureAwait(continueOnCapturedContext: false);
			}
			else if (_typedHandler3 != null)
			{
				await _typedHandler3.Invoke(message.Id).ConfigureAwait(continueOnCapturedContext: false);
			}
			else
			{
				// Reached only when the delegate passed to the constructor was null.
				throw new Exception("Unsupported handler type");
			}
		}
	}
}
