namespace EvviNo.Hub.Sdk.ClientPlatform.Api.DataCache
{
    /// <summary>
    /// The database file a cache provider stores its records in.
    /// </summary>
    public interface ICacheFileDbSettings
    {
        string DbFile { get; }
    }
}
