/*
 * Extension methods that let callers talk to a hub through an IClient using typed content instead
 * of hand-built API.HubMessage objects. Each publish helper fills in a message name, an optional
 * destination and optional content converted by API.Helpers.ToHubData, then hands the message to
 * IClient.PublishEventAsync or IClient.PublishRequestAsync; request replies are turned back into a
 * typed value with API.Extensions.ExtractValue. Synchronous variants block on the asynchronous
 * ones. The register helpers wrap a delegate in a MessageRegistration, EventRegistration or
 * RequestRegistration and pass it to IClient.RegisterHandler or RegisterHandlerAsync, using the
 * same default names the publish helpers use so that both sides meet. ResponseContext holds a
 * response together with a registration mask whose all-ones value marks an error.
 */
using System;
using System.Threading.Tasks;
using API = EvviNo.Hub.Sdk.ClientPlatform.Api;
using Google.Protobuf;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
    /// <summary>
    /// Pairs a hub response with the registration mask and data hash that come with it. The mask is
    /// nullable so that "no mask known" can be told apart from any real mask value, including zero.
    /// </summary>
    internal class ResponseContext
    {
        public API.HubResponse Response { get; set; }
        public uint? MessageRegistrationMask { get; set; }
        public string MessageDataHash { get; set; }
        /// <summary>
        /// The mask defaults to null, and Response and MessageDataHash start unset. Callers fill
        /// them in after construction.
        /// </summary>
        public ResponseContext(uint? messageRegistrationMask = null) { MessageRegistrationMask = messageRegistrationMask; }
    }

    internal static class ResponseContextExtensions
    {
        /// <summary>
        /// Lets callers test a possibly missing context without checking for null first. The mask
        /// test itself is done by API.Helpers.CheckRemoteRegistrationMask.
        /// </summary>
        public static bool CheckRemoteRegistrationMask(this ResponseContext o, API.NotifyType notifyType)
        {
            // A null context counts as "not registered" instead of throwing. A context whose mask
            // is null is still passed on, so API.Helpers decides how a null mask is handled.
            if (o == null) return false;
            return API.Helpers.CheckRemoteRegistrationMask(o.MessageRegistrationMask, notifyType);
        }
    }

    public static class ClientExtensions
    {
        /// <summary>
        /// Publishes an event that has only a name and no content. It uses the default options:
        /// waitSent false and no destination. The call blocks the current thread until the
        /// asynchronous publish completes. Because GetAwaiter().GetResult() is used, any exception
        /// comes out as the original exception and is not wrapped in an AggregateException.
        /// </summary>
        public static bool PublishEvent(this IClient client, string name)
        {
            return client.PublishEventAsync<object>(name, null).ConfigureAwait(false).GetAwaiter().GetResult();
        }
        
        /// <summary>
        /// Blocking form of the name-plus-content publish. It accepts any content type, and the
        /// content is converted by API.Helpers.ToHubData inside the asynchronous overload.
        /// </summary>
        public static bool PublishEvent<_ContentType>(this IClient client, string name, _ContentType eventContent, bool waitSent = false, string destination = null)
        {
            return client.PublishEventAsync<_ContentType>(name, eventContent, waitSent, destination).ConfigureAwait(false).GetAwaiter().GetResult();
        }
        
        /// <summary>
        /// Blocking form of the typed publish. The IMessage constraint makes overload resolution
        /// pick this variant for protobuf content when no explicit name is given. The event name is
        /// then taken from the type.
        /// </summary>
        public static bool PublishEvent<_ContentType>(this IClient client, _ContentType eventContent, bool waitSent = false, string destination = null)
            where _ContentType : IMessage
        {
            return client.PublishEventAsync<_ContentType>(eventContent, waitSent, destination).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Uses object as the type argument only so that the generic overload can be reused with
        /// null content, which leaves HubMessage.Content unset.
        /// </summary>
        public static Task<bool> PublishEventAsync(this IClient client, string name)
        {
            return client.PublishEventAsync<object>(name, null);
        }
        
        /// <summary>
        /// Builds the message in a fixed order: name first, then destination and content only when
        /// they are supplied. The finished message goes to IClient.PublishEventAsync, and the task
        /// it returns is passed back unchanged. waitSent is forwarded as is, so what it changes is
        /// decided by the client implementation.
        /// </summary>
        public static Task<bool> PublishEventAsync<_ContentType>(this IClient client, string name, _ContentType eventContent, bool waitSent = false, string destination = null)
        {
            var hubMessage = new API.HubMessage { Name = name };
            // With a null destination the Destination field is never assigned and keeps the
            // message's default.
            if (destination != null) hubMessage.Destination = destination;
            // The null check only skips reference types and nullable values. For a non-nullable
            // value type such as int the test is always true, so even 0 is converted by ToHubData
            // and sent as content.
            if (eventContent != null) hubMessage.Content = API.Helpers.ToHubData(eventContent);
            return client.PublishEventAsync(hubMessage, waitSent);
        }
        
        public static Task<bool> PublishEventAsync<_ContentType>(this IClient client, _ContentType eventContent, bool waitSent = false, string destination = null)
            where _ContentType : IMessage
        {
            // The event name is the simple name of the compile-time type argument, not of the
            // object's runtime type. A call with _ContentType = Foo is named "Foo" even if a
            // subclass instance is passed. For a generic type the CLR name carries an arity
            // suffix, for example "List`1".
            var hubMessage = new API.HubMessage { Name = typeof(_ContentType).Name };
            if (destination != null) hubMessage.Destination = destination;
            if (eventContent != null) hubMessage.Content = API.Helpers.ToHubData(eventContent);
            return client.PublishEventAsync(hubMessage, waitSent);
        }

        /// <summary>
        /// Typed request. The name comes only from the response type: _ResponseType = Status gives
        /// "GetStatus" whatever the request type is. Handlers registered through
        /// RegisterRequestHandler&lt;_ResponseType&gt; use the same "Get" + name rule and so
        /// receive these requests.
        /// </summary>
        public static async Task<_ResponseType> PublishRequestAsync<_RequestType, _ResponseType>(this IClient client, _RequestType requestContent, string destination = null)
            where _RequestType : IMessage
        {
            var hubMessage = new API.HubMessage { Name = "Get" + typeof(_ResponseType).Name };
            if (destination != null) hubMessage.Destination = destination;
            if (requestContent != null) hubMessage.Content = API.Helpers.ToHubData(requestContent);
            // ConfigureAwait(false) lets the rest of the method run on any thread. This keeps the
            // blocking wrappers below from waiting on a context they themselves occupy.
            var response = await client.PublishRequestAsync(hubMessage).ConfigureAwait(false);
            // Converts the raw hub response into _ResponseType. How a failed or empty response is
            // reflected in the result is up to API.Extensions.ExtractValue.
            return API.Extensions.ExtractValue<_ResponseType>(response);
        }
        
        /// <summary>
        /// Same as the typed request but with a caller-chosen name. It has no IMessage constraint,
        /// so any request type that ToHubData accepts can be sent.
        /// </summary>
        public static async Task<_ResponseType> PublishRequestAsync<_RequestType, _ResponseType>(this IClient client, string name, _RequestType requestContent, string destination = null)
        {
            var hubMessage = new API.HubMessage { Name = name };
            if (destination != null) hubMessage.Destination = destination;
            if (requestContent != null) hubMessage.Content = API.Helpers.ToHubData(requestContent);
            var response = await client.PublishRequestAsync(hubMessage).ConfigureAwait(false);
            return API.Extensions.ExtractValue<_ResponseType>(response);
        }

        /// <summary>
        /// Content-free request. The destination argument plays two roles: a string starting with
        /// the cache Get prefix becomes the message name itself, and any other string is treated as
        /// a routing destination.
        /// </summary>
        public static async Task<_ResponseType> PublishRequestAsync<_ResponseType>(this IClient client, string destination = null)
        {
            var hubMessage = new API.HubMessage();
            // StartsWith is used with its default culture-sensitive comparison. The prefix comes
            // from API.CacheAction.CreateString and is not hard-coded here. A null destination
            // skips this branch and falls to the "Get" + type name path.
            if (destination != null && destination.StartsWith(API.CacheAction<API.CacheActionType>.CreateString(API.CacheActionType.Get)))
            {
                // In the cache form Destination stays unset, because the whole string already
                // addresses the value through the name.
                hubMessage.Name = destination;
            }
            else
            {
                // Example: _ResponseType = Config with destination "nodeA" sends a message named
                // "GetConfig" with Destination "nodeA". With no destination it sends "GetConfig"
                // unrouted.
                hubMessage.Name = "Get" + typeof(_ResponseType).Name;
                if (destination != null) hubMessage.Destination = destination;
            }
            var response = await client.PublishRequestAsync(hubMessage).ConfigureAwait(false);
            return API.Extensions.ExtractValue<_ResponseType>(response);
        }

        /// <summary>
        /// Blocking wrapper over the typed request, with the same "Get" + response type naming. It
        /// blocks the calling thread until the reply arrives.
        /// </summary>
        public static _ResponseType PublishRequest<_RequestType, _ResponseType>(this IClient client, _RequestType requestContent, string destination = null)
            where _RequestType : IMessage
        {
            return client.PublishRequestAsync<_RequestType, _ResponseType>(requestContent, destination).ConfigureAwait(false).GetAwaiter().GetResult();
        }
        
        /// <summary>
        /// Blocking wrapper over the named request. Exceptions from the asynchronous path surface
        /// unwrapped.
        /// </summary>
        public static _ResponseType PublishRequest<_RequestType, _ResponseType>(this IClient client, string name, _RequestType requestContent, string destination = null)
        {
            return client.PublishRequestAsync<_RequestType, _ResponseType>(name, requestContent, destination).ConfigureAwait(false).GetAwaiter().GetResult();
        }
        
        /// <summary>
        /// Named request that also reports the hub status. The typed value is returned through the
        /// out parameter, which lets callers tell a default value from a failed request.
        /// </summary>
        public static API.MessageStatus PublishRequest<_RequestType, _ResponseType>(this IClient client, string name, _RequestType requestContent, out _ResponseType responseContent, string destination = null)
        {
            var hubMessage = new API.HubMessage { Name = name };
            if (destination != null) hubMessage.Destination = destination;
            if (requestContent != null) hubMessage.Content = API.Helpers.ToHubData(requestContent);
            // Calls IClient.PublishRequestAsync directly and blocks on it, because the raw
            // response is needed here for its Status as well as its value.
            var resp = client.PublishRequestAsync(hubMessage).ConfigureAwait(false).GetAwaiter().GetResult();
            // The value is extracted whatever the status is. Callers should check the returned
            // status before trusting responseContent.
            responseContent = API.Extensions.ExtractValue<_ResponseType>(resp);
            return resp.Status;
        }

        /// <summary>
        /// Status-returning counterpart of the typed request. It is named "Get" + response type
        /// name like the others, but unlike them it carries no IMessage constraint on the request
        /// type.
        /// </summary>
        public static API.MessageStatus PublishRequest<_RequestType, _ResponseType>(this IClient client, _RequestType requestContent, out _ResponseType responseContent, string destination = null)
        {
            var hubMessage = new API.HubMessage { Name = "Get" + typeof(_ResponseType).Name };
            if (destination != null) hubMessage.Destination = destination;
            if (requestContent != null) hubMessage.Content = API.Helpers.ToHubData(requestContent);
            var resp = client.PublishRequestAsync(hubMessage).ConfigureAwait(false).GetAwaiter().GetResult();
            responseContent = API.Extensions.ExtractValue<_ResponseType>(resp);
            return resp.Status;
        }
        
        /// <summary>
        /// Blocking wrapper over the content-free request. The cache-prefix rule for destination
        /// applies here too.
        /// </summary>
        public static _ResponseType PublishRequest<_ResponseType>(this IClient client, string destination = null)
        {
            return client.PublishRequestAsync<_ResponseType>(destination).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Registers a raw handler that works on hub messages. The string returned is whatever
        /// IClient.RegisterHandler produces for the registration. notify, adminHandler and
        /// adminPublisher are passed through unchanged.
        /// </summary>
        public static String RegisterEventHandler(this IClient client, IClientPlugin plugin, String messageName, HubEventHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new MessageRegistration<HubEventHandler>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Typed event handler under an explicit name. This overload and the next two differ only
        /// in the delegate shape, and each one selects the matching EventRegistration constructor.
        /// </summary>
        public static String RegisterEventHandler<_ContentType>(this IClient client, IClientPlugin plugin, String messageName, EventRegistration<_ContentType>.TypedMessageHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new EventRegistration<_ContentType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Same registration using the TypedMessageHandler2 delegate shape.
        /// </summary>
        public static String RegisterEventHandler<_ContentType>(this IClient client, IClientPlugin plugin, String messageName, EventRegistration<_ContentType>.TypedMessageHandler2 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new EventRegistration<_ContentType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Same registration using the TypedMessageHandler3 delegate shape.
        /// </summary>
        public static String RegisterEventHandler<_ContentType>(this IClient client, IClientPlugin plugin, String messageName, EventRegistration<_ContentType>.TypedMessageHandler3 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new EventRegistration<_ContentType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// The event name defaults to the simple name of _ContentType. This is the same name
        /// PublishEventAsync gives IMessage content published without a name, so the two pair up
        /// when they use the same type argument.
        /// </summary>
        public static String RegisterEventHandler<_ContentType>(this IClient client, IClientPlugin plugin, EventRegistration<_ContentType>.TypedMessageHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new EventRegistration<_ContentType>(plugin, typeof(_ContentType).Name, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Default-named registration for the TypedMessageHandler2 shape.
        /// </summary>
        public static String RegisterEventHandler<_ContentType>(this IClient client, IClientPlugin plugin, EventRegistration<_ContentType>.TypedMessageHandler2 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new EventRegistration<_ContentType>(plugin, typeof(_ContentType).Name, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Default-named registration for the TypedMessageHandler3 shape.
        /// </summary>
        public static String RegisterEventHandler<_ContentType>(this IClient client, IClientPlugin plugin, EventRegistration<_ContentType>.TypedMessageHandler3 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new EventRegistration<_ContentType>(plugin, typeof(_ContentType).Name, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Asynchronous counterpart of the explicit-name typed event registration. The returned
        /// task comes from IClient.RegisterHandlerAsync.
        /// </summary>
        public static Task<String> RegisterEventHandlerAsync<_ContentType>(this IClient client, IClientPlugin plugin, String messageName, EventRegistration<_ContentType>.TypedMessageHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new EventRegistration<_ContentType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Asynchronous registration of a raw event handler, wrapped in
        /// MessageRegistration&lt;HubEventHandler&gt; just like the blocking form.
        /// </summary>
        public static Task<String> RegisterEventHandlerAsync(this IClient client, IClientPlugin plugin, String messageName, HubEventHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new MessageRegistration<HubEventHandler>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Asynchronous explicit-name registration for the TypedMessageHandler2 shape.
        /// </summary>
        public static Task<String> RegisterEventHandlerAsync<_ContentType>(this IClient client, IClientPlugin plugin, String messageName, EventRegistration<_ContentType>.TypedMessageHandler2 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new EventRegistration<_ContentType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }
        
        /// <summary>
        /// Asynchronous explicit-name registration for the TypedMessageHandler3 shape.
        /// </summary>
        public static Task<String> RegisterEventHandlerAsync<_ContentType>(this IClient client, IClientPlugin plugin, String messageName, EventRegistration<_ContentType>.TypedMessageHandler3 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new EventRegistration<_ContentType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Asynchronous registration named after _ContentType. It pairs with events published from
        /// IMessage content of the same type.
        /// </summary>
        public static Task<String> RegisterEventHandlerAsync<_ContentType>(this IClient client, IClientPlugin plugin, EventRegistration<_ContentType>.TypedMessageHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new EventRegistration<_ContentType>(plugin, typeof(_ContentType).Name, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Asynchronous type-named registration for the TypedMessageHandler2 shape.
        /// </summary>
        public static Task<String> RegisterEventHandlerAsync<_ContentType>(this IClient client, IClientPlugin plugin, EventRegistration<_ContentType>.TypedMessageHandler2 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new EventRegistration<_ContentType>(plugin, typeof(_ContentType).Name, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Asynchronous type-named registration for the TypedMessageHandler3 shape.
        /// </summary>
        public static Task<String> RegisterEventHandlerAsync<_ContentType>(this IClient client, IClientPlugin plugin, EventRegistration<_ContentType>.TypedMessageHandler3 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new EventRegistration<_ContentType>(plugin, typeof(_ContentType).Name, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Registers a raw request handler. It uses the same MessageRegistration wrapper as the raw
        /// event handler but with the HubRequestHandler delegate type.
        /// </summary>
        public static String RegisterRequestHandler(this IClient client, IClientPlugin plugin, String messageName, HubRequestHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new MessageRegistration<HubRequestHandler>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Typed request handler under an explicit name, with both request and response types. The
        /// four overloads that follow differ only in delegate shape.
        /// </summary>
        public static String RegisterRequestHandler<_RequestType, _ResponseType>(this IClient client, IClientPlugin plugin, String messageName, MessageRegistration<_RequestType, _ResponseType>.TypedMessageHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new MessageRegistration<_RequestType, _ResponseType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Explicit-name request registration for the TypedMessageHandler2 shape.
        /// </summary>
        public static String RegisterRequestHandler<_RequestType, _ResponseType>(this IClient client, IClientPlugin plugin, String messageName, MessageRegistration<_RequestType, _ResponseType>.TypedMessageHandler2 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new MessageRegistration<_RequestType, _ResponseType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }
        
        /// <summary>
        /// Explicit-name request registration for the TypedMessageHandler3 shape.
        /// </summary>
        public static String RegisterRequestHandler<_RequestType, _ResponseType>(this IClient client, IClientPlugin plugin, String messageName, MessageRegistration<_RequestType, _ResponseType>.TypedMessageHandler3 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new MessageRegistration<_RequestType, _ResponseType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }
        
        /// <summary>
        /// Explicit-name request registration for the TypedMessageHandler4 shape.
        /// </summary>
        public static String RegisterRequestHandler<_RequestType, _ResponseType>(this IClient client, IClientPlugin plugin, String messageName, MessageRegistration<_RequestType, _ResponseType>.TypedMessageHandler4 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new MessageRegistration<_RequestType, _ResponseType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Registers under "Get" + the response type name, for example "GetStatus". That is the
        /// name sent by the typed and content-free PublishRequestAsync overloads, but not by
        /// cache-prefixed destinations, which use their own name.
        /// </summary>
        public static String RegisterRequestHandler<_ResponseType>(this IClient client, IClientPlugin plugin, RequestRegistration<_ResponseType>.TypedMessageHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new RequestRegistration<_ResponseType>(plugin, "Get" + typeof(_ResponseType).Name, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// "Get"-named registration for the TypedMessageHandler2 shape.
        /// </summary>
        public static String RegisterRequestHandler<_ResponseType>(this IClient client, IClientPlugin plugin, RequestRegistration<_ResponseType>.TypedMessageHandler2 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new RequestRegistration<_ResponseType>(plugin, "Get" + typeof(_ResponseType).Name, handler, notify, adminHandler, adminPublisher));
        }
        
        /// <summary>
        /// "Get"-named registration for the TypedMessageHandler3 shape.
        /// </summary>
        public static String RegisterRequestHandler<_ResponseType>(this IClient client, IClientPlugin plugin, RequestRegistration<_ResponseType>.TypedMessageHandler3 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new RequestRegistration<_ResponseType>(plugin, "Get" + typeof(_ResponseType).Name, handler, notify, adminHandler, adminPublisher));
        }
        
        /// <summary>
        /// "Get"-named registration for the TypedMessageHandler4 shape.
        /// </summary>
        public static String RegisterRequestHandler<_ResponseType>(this IClient client, IClientPlugin plugin, RequestRegistration<_ResponseType>.TypedMessageHandler4 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandler(new RequestRegistration<_ResponseType>(plugin, "Get" + typeof(_ResponseType).Name, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Asynchronous explicit-name typed request registration. It builds the same registration
        /// object as the blocking version.
        /// </summary>
        public static Task<String> RegisterRequestHandlerAsync<_RequestType, _ResponseType>(this IClient client, IClientPlugin plugin, String messageName, MessageRegistration<_RequestType, _ResponseType>.TypedMessageHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new MessageRegistration<_RequestType, _ResponseType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Asynchronous explicit-name request registration for the TypedMessageHandler2 shape.
        /// </summary>
        public static Task<String> RegisterRequestHandlerAsync<_RequestType, _ResponseType>(this IClient client, IClientPlugin plugin, String messageName, MessageRegistration<_RequestType, _ResponseType>.TypedMessageHandler2 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new MessageRegistration<_RequestType, _ResponseType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }
        
        /// <summary>
        /// Asynchronous explicit-name request registration for the TypedMessageHandler3 shape.
        /// </summary>
        public static Task<String> RegisterRequestHandlerAsync<_RequestType, _ResponseType>(this IClient client, IClientPlugin plugin, String messageName, MessageRegistration<_RequestType, _ResponseType>.TypedMessageHandler3 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new MessageRegistration<_RequestType, _ResponseType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }
        
        /// <summary>
        /// Asynchronous explicit-name request registration for the TypedMessageHandler4 shape.
        /// </summary>
        public static Task<String> RegisterRequestHandlerAsync<_RequestType, _ResponseType>(this IClient client, IClientPlugin plugin, String messageName, MessageRegistration<_RequestType, _ResponseType>.TypedMessageHandler4 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new MessageRegistration<_RequestType, _ResponseType>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Asynchronous registration under "Get" + the response type name.
        /// </summary>
        public static Task<String> RegisterRequestHandlerAsync<_ResponseType>(this IClient client, IClientPlugin plugin, RequestRegistration<_ResponseType>.TypedMessageHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new RequestRegistration<_ResponseType>(plugin, "Get" + typeof(_ResponseType).Name, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Asynchronous "Get"-named registration for the TypedMessageHandler2 shape.
        /// </summary>
        public static Task<String> RegisterRequestHandlerAsync<_ResponseType>(this IClient client, IClientPlugin plugin, RequestRegistration<_ResponseType>.TypedMessageHandler2 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new RequestRegistration<_ResponseType>(plugin, "Get" + typeof(_ResponseType).Name, handler, notify, adminHandler, adminPublisher));
        }
        
        /// <summary>
        /// Asynchronous "Get"-named registration for the TypedMessageHandler3 shape.
        /// </summary>
        public static Task<String> RegisterRequestHandlerAsync<_ResponseType>(this IClient client, IClientPlugin plugin, RequestRegistration<_ResponseType>.TypedMessageHandler3 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new RequestRegistration<_ResponseType>(plugin, "Get" + typeof(_ResponseType).Name, handler, notify, adminHandler, adminPublisher));
        }
        
        /// <summary>
        /// Asynchronous "Get"-named registration for the TypedMessageHandler4 shape.
        /// </summary>
        public static Task<String> RegisterRequestHandlerAsync<_ResponseType>(this IClient client, IClientPlugin plugin, RequestRegistration<_ResponseType>.TypedMessageHandler4 handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new RequestRegistration<_ResponseType>(plugin, "Get" + typeof(_ResponseType).Name, handler, notify, adminHandler, adminPublisher));
        }

        /// <summary>
        /// Asynchronous registration of a raw request handler.
        /// </summary>
        public static Task<String> RegisterRequestHandlerAsync(this IClient client, IClientPlugin plugin, String messageName, HubRequestHandler handler, API.NotifyType notify = API.NotifyType.None, bool adminHandler = false, bool adminPublisher = false)
        {
            return client.RegisterHandlerAsync(new MessageRegistration<HubRequestHandler>(plugin, messageName, handler, notify, adminHandler, adminPublisher));
        }
        
        /// <summary>
        /// An all-ones mask is reserved as an error marker, so it cannot also stand for a real
        /// combination of registration bits.
        /// </summary>
        internal static bool IsError(this ResponseContext responseContext)
        {
            // A missing context is reported as "not an error" rather than throwing.
            if (responseContext == null) return false;
            // Only the exact value counts as an error: a mask of 0xFFFFFFFF gives true, while
            // 0xFFFFFFFE gives false. A null mask also gives false, because a lifted comparison
            // with null is never equal.
            return responseContext.MessageRegistrationMask == uint.MaxValue;
        }
    }
}
