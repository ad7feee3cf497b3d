/*
 * Extension methods decide whether a hub message, or another registration, satisfies a
 * registration. Message matching combines the notify type, an optional hash condition that applies
 * only to cache events, and the registration's own name matching. Registration-to-registration
 * matching instead compares notify type, exact name and condition equality. The hash used by
 * conditions is read from the message's "hash" property.
 */
using System;


namespace EvviNo.Hub.Sdk.ClientPlatform.Api
{
    public static class RegistrationItemExtensions
    {
        /// <summary>
        /// Returns null when the message, its properties or the "hash" entry is missing, so either
        /// hash condition then fails.
        /// </summary>
        static string GetHashFromMessage(HubMessage message)
        {
            if (message == null || message.Properties == null)
            {
                return null;
            }
            string dataHash;
            message.Properties.TryGetValue("hash", out dataHash);
            return dataHash;
        }

        /// <summary>
        /// A condition with no hash case set accepts every message, while both hash cases reject a
        /// message that carries no hash.
        /// </summary>
        public static bool Matches(this DataConditionRecord o, HubMessage message) 
        {
            switch (o.ValueCase)
            {
                case DataConditionRecord.ValueOneofCase.DataMatchHash:
                {
                    string dataHash = GetHashFromMessage(message);
                    return (o.DataMatchHash != null && dataHash != null && o.DataMatchHash == dataHash);                    
                }

                case DataConditionRecord.ValueOneofCase.DataNotMatchHash:
                {
                    string dataHash = GetHashFromMessage(message);
                    return (o.DataNotMatchHash != null && dataHash != null && o.DataNotMatchHash != dataHash);
                }

                default:
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Two null conditions match and one null fails; two non-null conditions with no hash case
        /// set fall to default and do not match.
        /// </summary>
        public static bool Matches(this DataConditionRecord o, DataConditionRecord o2)
        {
            if (o == null || o2 == null)
            {
                return (o == o2);
            }

            if (o.ValueCase != o2.ValueCase)
            {
                return false;
            }
            
            switch (o.ValueCase)
            {
                case DataConditionRecord.ValueOneofCase.DataMatchHash:
                {
                    return (o.DataMatchHash.Equals(o2.DataMatchHash));
                }

                case DataConditionRecord.ValueOneofCase.DataNotMatchHash:
                {
                    return (o.DataNotMatchHash.Equals(o2.DataNotMatchHash));
                }

                default:
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The condition is tested only when the message is a cache event and the registration has
        /// one; passing false for matchNotification or matchName skips that test.
        /// </summary>
        public static bool Matches(this IRegistrationItem registration, HubMessage message, bool matchNotification = true, bool matchName = true)
        {
            return ((registration != null)
                    && ((!matchNotification) || message.Notify == registration.Notify)
                    && ((!Helpers.IsCacheEvent(message) || registration.Condition == null)
                        || Matches(registration.Condition, message))
                    && (!matchName || registration.NameMatches(message.Name)));
        }

        public static bool Matches(this IRegistrationItem registration, IRegistrationItem registration2)
        {
            if (registration == null || registration2 == null)
            {
                return (registration == registration2);
            }

            // Names are compared literally and case-sensitively here, so wildcards are not
            // expanded, unlike NameMatches.
            return(registration.Notify == registration2.Notify
                   && registration.Name.Equals(registration2.Name)
                   && Matches(registration.Condition, registration2.Condition));
        }
    }
}
