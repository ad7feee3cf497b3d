/*
 * Registrations that tie a plugin to a Subscription held in Data. The abstract base builds a fresh
 * subscription with a new ObjectId from a name mask, wraps a given subscription, or takes another
 * registration's subscription and plugin, and each time the handler name comes from the plugin.
 * The generic form adds the Handler delegate and sets the message type from T.
 */
using MongoDB.Bson;
using Newtonsoft.Json;

using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	public abstract class MessageRegistration : RegistrationItem, IMessageRegistration
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public IClientPlugin Plugin { get; private set; }

		public string HandlerName
		{
			get
			{
				// Reading the property fills an empty Data.HandlerName from the plugin, so a
				// getter call can change the subscription.
				if (Plugin != null && string.IsNullOrEmpty(Data.HandlerName))
				{
					Data.HandlerName = Plugin.Name;
				}
				return Data.HandlerName;
			}
			set
			{
				Data.HandlerName = value;
			}
		}

		/// <summary>
		/// plugin.Name is read while building the subscription, so a null plugin throws here.
		/// </summary>
		protected MessageRegistration(IClientPlugin plugin, string nameMask,
			MessageType handlerType,
			NotifyType notify = NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) : base(new Subscription
			{
				Id = ObjectId.GenerateNewId().ToString(),
				Name = nameMask,
				HandlerName = plugin.Name,
				MsgType = handlerType,
				Notify = notify,
				RequiresAdminHandler = adminHandler,
				RequiresAdminPublisher = adminPublisher,
			})
		{
			Plugin = plugin;
		}

		protected MessageRegistration(IClientPlugin plugin, Subscription subscription) :
			base(subscription)
		{
			this.Plugin = plugin;
			// The given subscription's handler name is overwritten with the plugin's name; a null
			// plugin throws.
			Data.HandlerName = Plugin.Name;
		}
		protected MessageRegistration(IMessageRegistration registration) :
			base(registration.Data)
		{
			this.Plugin = registration.Plugin;
			Data.HandlerName = Plugin.Name;
		}
	}

	public class MessageRegistration<T> : MessageRegistration
	{
		public T Handler { get; set; }

		public MessageRegistration(IMessageRegistration registration, T handler) :
			base(registration)
		{
			Handler = handler;
			// Only HubEventHandler and HubRequestHandler change MsgType; any other T keeps the
			// type already in the subscription.
			if (typeof(T) == typeof(HubEventHandler))
			{
				MsgType = MessageType.Event;
				return;
			}

			if (typeof(T) == typeof(HubRequestHandler))
			{
				MsgType = MessageType.Request;
			}
		}
		public MessageRegistration(IClientPlugin plugin, Subscription subscription, T handler)
			: base(plugin, subscription)
		{
			Handler = handler;

			if (typeof(T) == typeof(HubEventHandler))
			{
				MsgType = MessageType.Event;
				return;
			}

			if (typeof(T) == typeof(HubRequestHandler))
			{
				MsgType = MessageType.Request;
			}
		}
		/// <summary>
		/// Here any T other than HubRequestHandler is registered as an Event, unlike the other two
		/// constructors.
		/// </summary>
		public MessageRegistration(IClientPlugin plugin, string nameMask,
			T handler,
			NotifyType notify = NotifyType.Default,
			bool adminHandler = false, bool adminPublisher = false) :
			base(plugin, nameMask, typeof(T) == typeof(HubRequestHandler) ? MessageType.Request : MessageType.Event,
				notify, adminHandler, adminPublisher)
		{
			Handler = handler;
		}
	}
}
