using System;
using System.Text.RegularExpressions;


namespace EvviNo.Hub.Sdk.ClientPlatform.Api
{
    /// <summary>
    /// A mutable version of IRegistrationItem.  This cross-references
    /// a registration that was previously sent to the server.  In particular,
    /// since this is linked to the remote, its name may contain wildcards that
    /// will permit matching other subscriptions on the client end.
    /// </summary>
    public class RegistrationItem : IRegistrationItem
    {
        /// <summary>
        /// Holds the Subscription itself, so the property setters below write straight into it.
        /// </summary>
        public Subscription Data { get; private set; }

        public DataConditionRecord Condition { get; set; }

        public static readonly char[] WildCards = new char[] { '*', '?' };
        private Regex NameMatcher { get; set; }

        public NotifyType Notify { get { return Data.Notify; } }

        public RegistrationItem(Subscription remoteRegistration)
        {
            MergeFrom(remoteRegistration);
        }

        /// <summary>
        /// Rebuilds the wildcard matcher from the new name, so it must be called whenever the name
        /// changes; setting Name through the property leaves the old matcher in place.
        /// </summary>
        public void MergeFrom(Subscription remoteRegistration)
        {
            Data = remoteRegistration;

            if (remoteRegistration.Name.IndexOfAny(WildCards) >= 0)
            {
                // Escapes the whole name, then turns the escaped \* and \? back into .* and ., so
                // other regex characters stay literal. For example "chat.*" becomes ^chat\..*$ and
                // matches "chat.room" but not "chatroom".
                NameMatcher = new Regex(
                    "^" + Regex.Escape(remoteRegistration.Name).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline, System.Threading.Timeout.InfiniteTimeSpan);
            }
            else
            {
                // Clearing the matcher makes a name without wildcards fall back to exact
                // comparison.
                NameMatcher = null;
            }
        }

        #region IRegistrationItem implementation

        public string Id { get { return Data.Id; } set { Data.Id = value; } }

        public string Name { get { return Data.Name; } set { Data.Name = value; } }

        public MessageType MsgType { get { return Data.MsgType; } set { Data.MsgType = value; } }

        public bool RequiresAdminHandler { get { return Data.RequiresAdminHandler; } set { Data.RequiresAdminHandler = value; } }

        public bool RequiresAdminPublisher { get { return Data.RequiresAdminPublisher; } set { Data.RequiresAdminPublisher = value; } }
 
        #endregion

        /// <summary>
        /// A RegistrationIdentifier may have been registered with a <see cref="Name"/>
        /// containing ? and * wildcard characters.  NameMatches does the primitive work
        /// of selecting the correct subscriptions for a message name.
        /// </summary>
        /// <returns><c>true</c>, if no wildcards were used and name is equal to the name of the
        /// subscription (case insensitive comparison), or if wildcards were used and name matches
        /// subscription  name after the appropriate wildcard expansion.  Otherwise returns <c>false</c></returns>
        /// <param name="name">Name.</param>
        public bool NameMatches(string name)
        {
            // Both branches ignore case. The exact branch throws if name is null.
            return ((NameMatcher != null)
                ? NameMatcher.IsMatch(name)
                : name.Equals(Name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
