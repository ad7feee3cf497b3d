using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;

namespace EvviNo.Hub.Sdk.ClientPlatform.Api.DataCache
{
    /// <summary>
    /// Base class used to simplify cache provider implementations.
    /// </summary>
    /// <typeparam name="_ConnectionType">The provider cache connection type.</typeparam>
    /// <typeparam name="_RawConnectionType">The raw database  connection type.</typeparam>
    public abstract class CacheProviderBase<_ConnectionType, _RawConnectionType> : DisposableBase
        where _ConnectionType : ICacheConnection
    {
        /// <summary>
        /// True if this provider owns the connection and will close it.
        /// </summary>
        protected readonly bool connectionOwner;

        /// <summary>
        /// Gets or sets the cache file database settings.
        /// </summary>
        public ICacheFileDbSettings Settings { get; protected set; }

        /// <summary>
        /// Gets or sets the cache connection.
        /// </summary>
        public ICacheConnection Connection { get; protected set; }

        /// <summary>
        /// The cache can be initialized as read-only
        /// </summary>
        public bool ReadOnly { get; private set; }

        /// <summary>
        /// Gets the database connection.
        /// If it is null, it calls <see cref="CreateConnection"/> the first time this is
        /// accessed.
        /// Conditionally checks for null using ?. already.
        /// </summary>
        protected _RawConnectionType DbConnection
        {
            get
            {
                if (Connection == null)
                {
                    Connection = CreateConnection();
                }
                // Connection is never null at this point, since the branch above just assigned it,
                // unless CreateConnection itself returned null. The cast then fails only if the
                // connection object is not of _RawConnectionType.
                return (_RawConnectionType)Connection?.Connection;
            }
        }

        /// <summary>
        /// Gets the provider specific connection.
        /// If it is null, it calls <see cref="CreateConnection"/> the first time this is
        /// accessed.
        /// No need to conditionally test for null using ?., obviously does not work for structs
        /// </summary>
        protected _ConnectionType CacheConnection
        {
            get
            {
                if (Connection == null)
                {
                    Connection = CreateConnection();
                }
                // Unlike DbConnection, this cast throws if the stored connection is not a
                // _ConnectionType.
                return (_ConnectionType)Connection;
            }
        }

        /// <summary>
        /// Gets the database filename, possibly returning
        /// a default memory database.
        /// </summary>
        public string DatabaseFile
        {
            get
            {
                // A null DbFile falls back to a fixed name instead of throwing. A DbFile that is
                // set but empty is passed through unchanged.
                return Settings.DbFile ?? "memdb1";
            }
        }

        /// <summary>
        /// Creates the cache provider base instance.
        /// </summary>
        /// <param name="settings">The connection file settings.</param>
        /// <param name="readOnly">True if the cache is readonly.</param>
        /// <param name="connection">An existing connection.
        /// If the connection is null, the provider is the owner
        /// and will close it when the provider is disposed.</param>
        protected CacheProviderBase(ICacheFileDbSettings settings,
            bool readOnly = false,
            ICacheConnection connection = null)
        {
            // ReadOnly can only be set here, so it cannot change after construction.
            ReadOnly = readOnly;
            Connection = connection;
            // Ownership is fixed at construction. A connection that was passed in is left open on
            // dispose, while one created lazily by either accessor is closed, because
            // connectionOwner stays true.
            connectionOwner = connection == null;
            Settings = settings;
        }

        /// <summary>
        /// Handles cleanup of resources. 
        /// If the provider is the owner, it will also close the database connection.
        /// </summary>
        protected override void OnDispose()
        {
            if (connectionOwner)
            {
                // The null check covers a provider that never touched either accessor, since no
                // connection was ever created.
                Connection?.Dispose();
            }
        }

        /// <summary>
        /// Creates or reuses a database connection of the provider specific type.
        /// </summary>
        /// <param name="connection">An existing connection.
        /// If the connection is null, the current provider connection is used.</param>
        /// <returns>The connection cast as the provider connection.
        /// May be null if the connection is not created or already closed.</returns>
        protected _ConnectionType GetConnection(ICacheConnection connection = null)
        {
            // A passed-in connection takes precedence over the provider's own. If both are null,
            // the result is null when _ConnectionType is a reference type, while a struct type
            // would throw on the cast.
            return (_ConnectionType)(connection ?? Connection);
        }

        /// <summary>
        /// Creates a provider specific connection that should call <see cref="ICacheProvider.InitializeDatabase"/>.
        /// </summary>
        public abstract ICacheConnection CreateConnection();
    }
}
