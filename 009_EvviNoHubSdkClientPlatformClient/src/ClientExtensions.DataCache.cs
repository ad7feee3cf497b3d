using System;
using System.Threading.Tasks;

using EvviNo.Hub.Sdk.ClientPlatform.Api;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	/// <summary>
	/// Cache operations are expressed as hub messages whose name is built by CacheAction from the
	/// action, the cache name and an optional data name, so the same helpers cover events, requests
	/// and change registrations.
	/// </summary>
	public static class ClientExtensionsDataCache
	{
		///<summary>
		/// Set the specified data cache settings.
		/// </summary>
		/// <param name="client"></param>
		/// <param name="cacheName"></param>
		/// <param name="settings"></param>
		/// <returns></returns>
		public static Task<bool> SetDataCacheSettingsAsync(this IClient client, string cacheName, CacheSettings settings)
		{
			// Settings travel as an event rather than a request, so the returned flag only reports
			// the publish and not whether the cache accepted the settings.
			return client.PublishEventAsync<CacheSettings>(CacheAction<CacheActionType>.CreateString(CacheActionType.SetCacheSettings, cacheName), settings,
				waitSent: true);
		}

		#region Delete Data
		/// <summary>
		/// Deletes a value from a cache.  If a data name is provided, only delete that data value.  
		/// If a data name is not provided, delete the cache and all data within that cache.
		/// </summary>
		/// <param name="client"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		/// <returns></returns>
		public static bool DeleteData(this IClient client,
			string cacheName, string dataName = default)
		{
			// The request carries only a name and no content; the cache and data to delete are
			// both encoded in that name.
			var response = client.PublishRequest(new HubMessage
			{
				Name = CacheAction<CacheActionType>.CreateString(CacheActionType.DeleteData, cacheName, dataName)
			});

			// NotFound counts as success so that deleting something already gone is idempotent; a
			// null response, meaning no reply, reports failure.
			return response != null &&
				(response.Status == MessageStatus.Success ||
				response.Status == MessageStatus.NotFound);
		}
		/// <summary>
		/// Async alternative to DeleteData
		/// </summary>
		/// <param name="client"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		/// <returns></returns>
		public static async Task<bool> DeleteDataAsync(this IClient client,
			string cacheName, string dataName = default)
		{
			var response = await client.PublishRequestAsync(new HubMessage
			{
				Name = CacheAction<CacheActionType>.CreateString(CacheActionType.DeleteData, cacheName, dataName)
			}).ConfigureAwait(continueOnCapturedContext: false);

			// Same rule as the synchronous form: Success or NotFound is true, and a null response
			// or any other status is false.
			return response != null &&
				(response.Status == MessageStatus.Success ||
				response.Status == MessageStatus.NotFound);
		}
		#endregion

		#region Get Data
		/// <summary>
		/// Retrieves a value from a cache.
		/// </summary>
		/// <typeparam name="_DataType"></typeparam>
		/// <param name="client"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		/// <returns></returns>
		public static _DataType GetData<_DataType>(this IClient client,
			string cacheName, string dataName = default)
		{
			// With no data name the request names only the cache; what comes back then depends on
			// the cache side, and a missing value yields whatever PublishRequest returns for no
			// content.
			return client.PublishRequest<object, _DataType>(CacheAction<CacheActionType>.CreateString(CacheActionType.Get, cacheName, dataName), null);
		}
		/// <summary>
		/// Asynchronously retrieves a value from a cache.
		/// </summary>
		/// <typeparam name="_DataType"></typeparam>
		/// <param name="client"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		/// <returns></returns>
		public static Task<_DataType> GetDataAsync<_DataType>(this IClient client,
			string cacheName, string dataName = default)
		{
			return client.PublishRequestAsync<object, _DataType>(CacheAction<CacheActionType>.CreateString(CacheActionType.Get, cacheName, dataName), null);
		}
		#endregion

		#region Set Data
		/// <summary>
		/// Stores a value in a cache.
		/// </summary>
		/// <typeparam name="_DataType"></typeparam>
		/// <param name="client"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		/// <param name="data"></param>
		public static string SetData<_DataType>(this IClient client,
			string cacheName, string dataName, _DataType data)
		{
			// The returned string is the cache's reply to the store, not the stored value.
			return client.PublishRequest<_DataType, string>(CacheAction<CacheActionType>.CreateString(CacheActionType.Set, cacheName, dataName), data);
		}
		/// <summary>
		/// Asynchronously sets a value in a cache.
		/// </summary>
		/// <typeparam name="_DataType"></typeparam>
		/// <param name="client"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public static Task<string> SetDataAsync<_DataType>(this IClient client,
			string cacheName, string dataName, _DataType data)
		{
			return client.PublishRequestAsync<_DataType, string>(CacheAction<CacheActionType>.CreateString(CacheActionType.Set, cacheName, dataName), data);
		}
		#endregion

		#region Data Exists
		/// <summary>
		/// Checks to see if a value exists in a cache.
		/// </summary>
		/// <param name="client"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		public static bool DataExists(this IClient client,
			string cacheName, string dataName)
		{
			// Unlike DeleteData, NotFound here means false, because the question is whether the
			// value exists.
			var response = client.PublishRequest(new HubMessage
			{
				Name = CacheAction<CacheActionType>.CreateString(CacheActionType.DataExists, cacheName, dataName)
			});
			// A null response is treated the same as a missing value.
			return response != null && response.Status == MessageStatus.Success;
		}
		/// <summary>
		/// Asynchronously checks to see if a value exists in a cache.
		/// </summary>
		/// <param name="client"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		/// <returns></returns>
		public static async Task<bool> DataExistsAsync(this IClient client,
			string cacheName, string dataName)
		{
			var response = await client.PublishRequestAsync(new HubMessage
			{
				Name = CacheAction<CacheActionType>.CreateString(CacheActionType.DataExists, cacheName, dataName)
			}).ConfigureAwait(continueOnCapturedContext: false);
			return response != null && response.Status == MessageStatus.Success;
		}
		#endregion

		#region Data Changed Handler Registration
		/// <summary>
		/// Register to receive notifications when the data stored with the specified cache matching the 
		/// dataName changes
		/// </summary>
		/// <param name="client"></param>
		/// <param name="plugin"></param>
		/// <param name="handler"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		/// <returns></returns>
		public static Task<string> RegisterDataChangedHandlerAsync(this IClient client,
			IClientPlugin plugin, HubEventHandler handler,
			string cacheName, string dataName)
		{
			// All change registrations subscribe to the DataUpdate event name for the cache and
			// data name, so one handler per name receives every update to that value.
			var registration = new MessageRegistration<HubEventHandler>(plugin,
				CacheAction<CacheEventType>.CreateString(CacheEventType.DataUpdate, cacheName, dataName), handler);
			return RegisterHandlerAsync(client, registration);
		}

		/// <summary>
		/// Register to receive notifications when the data stored with the specified cache matching the 
		/// dataName matches dataMatch
		/// </summary>
		/// <typeparam name="_DataType"></typeparam>
		/// <param name="client"></param>
		/// <param name="plugin"></param>
		/// <param name="handler"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		/// <param name="dataMatch"></param>
		/// <returns></returns>
		public static Task<string> RegisterDataChangedHandlerAsync<_DataType>(this IClient client,
			IClientPlugin plugin, HubEventHandler handler,
			string cacheName, string dataName, _DataType dataMatch)
		{
			// A null dataMatch leaves the registration without a condition, so it behaves like the
			// overload that takes no match.
			var registration = new MessageRegistration<HubEventHandler>(plugin,
				CacheAction<CacheEventType>.CreateString(CacheEventType.DataUpdate, cacheName, dataName), handler);
			return RegisterHandlerAsync(client, registration, dataMatch);
		}

		/// <summary>
		/// Register to receive notifications when the data stored with the specified cache matching the 
		/// dataName changes, including the updated data.
		/// </summary>
		/// <typeparam name="_DataType"></typeparam>
		/// <param name="client"></param>
		/// <param name="plugin"></param>
		/// <param name="handler"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		/// <returns></returns>
		public static Task<string> RegisterDataChangedHandlerAsync<_DataType>(this IClient client,
			IClientPlugin plugin, DataRegistration<_DataType>.TypedMessageHandler handler,
			string cacheName, string dataName)
		{
			// The typed registration converts each update's content to _DataType before calling
			// the handler.
			var registration = new DataRegistration<_DataType>(plugin,
				CacheAction<CacheEventType>.CreateString(CacheEventType.DataUpdate, cacheName, dataName), handler);
			return RegisterHandlerAsync(client, registration);
		}

		/// <summary>
		/// Register to receive notifications when the data stored with the specified cache matching the 
		/// dataName matches dataMatch, including the updated data, although the updated data is required to match the 
		/// dataMatch provided is data is provided in the notification.
		/// </summary>
		/// <typeparam name="_DataType"></typeparam>
		/// <param name="client"></param>
		/// <param name="plugin"></param>
		/// <param name="handler"></param>
		/// <param name="cacheName"></param>
		/// <param name="dataName"></param>
		/// <param name="dataMatch"></param>
		/// <returns></returns>
		public static Task<string> RegisterDataChangedHandlerAsync<_DataType>(this IClient client,
			IClientPlugin plugin, DataRegistration<_DataType>.TypedMessageHandler handler,
			string cacheName, string dataName, _DataType dataMatch)
		{
			var registration = new DataRegistration<_DataType>(plugin,
				CacheAction<CacheEventType>.CreateString(CacheEventType.DataUpdate, cacheName, dataName), handler);
			// dataMatch may be a plain value or a ready-made DataCondition; see
			// CreateDataCondition.
			return RegisterHandlerAsync(client, registration, dataMatch);
		}
		#endregion

		#region RegisterMessageHandlerSupport
		/// <summary>
		/// Create the condition used when registering a data changed handler
		/// </summary>
		/// <typeparam name="_DataType"></typeparam>
		/// <param name="dataOrCondition"></param>
		/// <returns></returns>
		private static DataCondition CreateDataCondition<_DataType>(
			_DataType dataOrCondition)
		{
			// The check uses the static type argument, so a DataCondition passed as object or as a
			// base type is wrapped as a data value instead of being used as a condition.
			if (typeof(_DataType) != typeof(DataCondition))
			{
				return new DataCondition
				{
					DataMatch = dataOrCondition.ToHubData()
				};
			}

			// The double cast is needed because a generic parameter cannot be cast straight to a
			// concrete class.
			return (DataCondition)(object)dataOrCondition;
		}

		/// <summary>
		/// Private method to register a handler without a specific data match being provided
		/// </summary>
		/// <param name="client"></param>
        /// <param name="registration"></param>
		private static Task<string> RegisterHandlerAsync(IClient client,
			IMessageRegistration registration) => client.RegisterHandlerAsync(registration);

		/// <summary>
		/// Private method to register a handler with a specific data match provided.
		/// </summary>
		/// <typeparam name="_DataType"></typeparam>
		/// <param name="client"></param>
		/// <param name="registration"></param>
		/// <param name="dataMatch"></param>
		private static Task<string> RegisterHandlerAsync<_DataType>(IClient client,
			IMessageRegistration registration, _DataType dataMatch)
		{
			// For value types this test is always true, so a default such as 0 still becomes a
			// match condition.
			if (dataMatch != null)
			{
				// This writes into the registration's shared Data, so the condition must be set
				// before the registration is sent.
				registration.Data.Condition = CreateDataCondition(dataMatch);
			}

			return client.RegisterHandlerAsync(registration);
		}
		#endregion
	}
}
