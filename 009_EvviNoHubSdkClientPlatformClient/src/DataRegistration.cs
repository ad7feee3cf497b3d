/*
 * Adapts a typed cache data-change callback to the untyped event handler that MessageRegistration
 * delivers: each constructor stores the typed delegate and points Handler at OnBaseHandler, which
 * splits the message name into cache and data names, reads an optional hash and extracts the
 * content before calling back.
 */
using System;
using System.Threading.Tasks;

using EvviNo.Hub.Sdk.ClientPlatform.Api;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	public class DataRegistration<_DataType> : MessageRegistration<HubEventHandler>
	{
		public delegate Task TypedMessageHandler(
			string messageId,
			string cacheName,
			string dataName,
			string dataHash,
			_DataType request);

		private readonly TypedMessageHandler _typedHandler;

		public DataRegistration(IMessageRegistration registration, TypedMessageHandler handler)
			: base(registration, default)
		{
			this._typedHandler = handler;
			// The base receives default as its handler, so this assignment is what makes incoming
			// events reach the typed delegate.
			Handler = OnBaseHandler;
		}
		public DataRegistration(IClientPlugin plugin, Subscription subscription, TypedMessageHandler handler)
			: base(plugin, subscription, default)
		{
			this._typedHandler = handler;
			Handler = OnBaseHandler;
		}

		public DataRegistration(IClientPlugin plugin, string dataName, TypedMessageHandler handler) :
			base(plugin, dataName, default)
		{
			this._typedHandler = handler;
			Handler = OnBaseHandler;
		}

		public async Task OnBaseHandler(HubMessage message)
		{
			// A message without a "hash" property leaves dataHash null, and the callback still
			// runs.
			message.Properties.TryGetValue("hash", out string dataHash);

			var actionEvent = CacheAction<CacheEventType>.Parse(message.Name);

			// A name that cannot be parsed throws rather than skipping the message.
			if (actionEvent == null)
			{
				throw new Exception("Could not parse data event message name");
			}

			if (_typedHandler != null)
			{
				_DataType data = message.Content.ExtractValue<_DataType>();

				await _typedHandler.Invoke(message.Id,
					actionEvent.CacheName,
					actionEvent.DataName,
					dataHash, data).ConfigureAwait(continueOnCapturedContext: false);
			}
			else
			{
				throw new Exception("Unsupported handler type");
			}
		}
	}
}
