using System;

namespace EvviNo.Hub.Sdk.ClientPlatform.Api.DataCache
{
    /// <summary>
    /// A cache provider's connection, wrapping the raw database connection.
    /// </summary>
    public interface ICacheConnection : IDisposable
    {
        object Connection { get; }
    }
}
