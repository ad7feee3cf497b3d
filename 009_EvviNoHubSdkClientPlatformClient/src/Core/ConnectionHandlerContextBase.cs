using System;
using System.Threading;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.Security;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client.Core
{
    /// <summary>
    /// Shared state for one run of the connection loop. Each run links to the run before it through
    /// PreviousContext, so the "Last" values are read from that context, not stored here. With no
    /// previous context, LastErrorMessage is null and LastConnectionState is Disconnected.
    /// </summary>
    public abstract class ConnectionHandlerContextBase : IConnectionHandlerContext
    {
        /// <summary>
        /// Gets or sets the computed ConnectionId
        /// </summary>
        public abstract string ConnectionId { get; set; }

        /// <summary>
        /// Gets the <see cref="CancellationTokenSource"/> of this run's connection
        /// </summary>
        public abstract CancellationTokenSource ConnectionCancellation { get; }

        /// <summary>
        /// The previous context
        /// </summary>
        public IConnectionHandlerContext PreviousContext { get; set; }

        /// <summary>
        /// The client's cert on its last loop run
        /// </summary>
        public string CurrentClientCert { get; set; }

        /// <summary>
        /// The latest error message
        /// </summary>
        public string NewErrorMessage { get; set; }

        /// <summary>
        /// The error message from the previous run
        /// </summary>
        public string LastErrorMessage => PreviousContext?.NewErrorMessage;

        /// <summary>
        /// Gets and sets a flag indicating if the client has been stopped
        /// </summary>
        public bool ClientStopped { get; set; }

        /// <summary>
        /// Gets and sets the client's <see cref="CancellationTokenSource"/>
        /// </summary>
        public CancellationTokenSource ClientCancellation { get; set; }

        /// <summary>
        /// Gets and sets the new <see cref="HostConnectionState"/>
        /// </summary>
        public HostConnectionState NewConnectionState { get; set; }

        /// <summary>
        /// Gets the last <see cref="HostConnectionState"/>
        /// </summary>
        public HostConnectionState LastConnectionState => PreviousContext?.NewConnectionState ?? HostConnectionState.Disconnected;

        /// <summary>
        /// Gets and sets the <see cref="AuthenticationStatus"/>
        /// </summary>
        public virtual AuthenticationStatus AuthStatus { get; set; }

        /// <summary>
        /// Check if any settings have changed
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public virtual bool SettingsChanged(ClientSettings settings)
        {
            // Only the client cert is compared, and null-conditionally, so a missing Security or
            // Certs section counts as null. A null cert matches a null CurrentClientCert and
            // returns false. Settings itself must not be null.
            return CurrentClientCert != settings.Security?.Certs?.ClientCert;
        }

        /// <summary>
        /// Updates current settings
        /// </summary>
        /// <param name="settings"></param>
        public virtual void UpdateSettings(ClientSettings settings)
        {
            // Stores the cert with the same null-conditional path SettingsChanged reads, so
            // calling this right after makes SettingsChanged return false for the same settings.
            CurrentClientCert = settings.Security?.Certs?.ClientCert;
        }

        /// <summary>
        /// Resets the loop context
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// <see cref="DateTime"/> of the last connection error
        /// </summary>
        public DateTime LastConnectionErrorTime { get; set; } = DateTime.MinValue;
    }
}
