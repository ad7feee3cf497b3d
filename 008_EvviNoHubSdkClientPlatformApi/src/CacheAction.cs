/*
 * Builds and parses the slash-separated names of cache commands and cache events. Each name is a
 * prefix chosen by the enum type T plus an enum member, then a cache name, then an optional data
 * name that may itself contain slashes. Parse reads such a name back, the CreateString overloads
 * and ToString build one, and ExtractProperties splits off a '?' query part.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvviNo.Hub.Sdk.ClientPlatform.Api
{
    public class CacheAction<T>
    {
        private const string _commandPrefix = "$cacheCmd.";
        private const string _eventPrefix = "$cacheEvt.";

        public T CommandType { get; set; }

        public string CacheName { get; set; }

        public string? DataName { get; set; }

        /// <summary>
        /// Splits on every '/' and returns null for fewer than two segments. The first segment
        /// loses as many leading characters as the prefix has, without checking them, and the rest
        /// must name a member of T or Enum.Parse throws out of this method. Later segments are
        /// re-joined, so "$cacheCmd.M/cache/a/b" gives CacheName "cache" and DataName "a/b".
        /// </summary>
        public static CacheAction<T>? Parse(string command)
        {
            string[] parts = command.Split('/');
            if (parts.Length < 2)
            {
                return null;
            }
            string commandName = parts[0].Substring(Prefix.Length);
            return new CacheAction<T>
            {
                CommandType = (T)Enum.Parse(typeof(T), commandName),
                CacheName = parts[1],
                DataName = parts.Length > 2 ? string.Join("/", parts.Skip(2)) : null
            };
        }

        /// <summary>
        /// Only T equal to CacheEventType selects the event prefix; every other T gets the command
        /// prefix.
        /// </summary>
        public static string Prefix
        {
            get
            {
                if (typeof(T) == typeof(CacheEventType))
                {
                    return _eventPrefix;
                }
                return _commandPrefix;
            }
        }

        public static string CreateString(CacheActionType actionType)
        {
            return $"{_commandPrefix}{actionType}";
        }

        public static string CreateString(CacheEventType actionType)
        {
            return $"{_eventPrefix}{actionType}";
        }

        /// <summary>
        /// The is-checks test the runtime value, so matching enums get the same text as the typed
        /// overloads; any other T yields an empty string.
        /// </summary>
        public static string CreateString(T actionType)
        {
            if (actionType is CacheActionType)
            {
                return $"{_commandPrefix}{actionType}";
            }
            if (actionType is CacheEventType)
            {
                return $"{_eventPrefix}{actionType}";
            }
            return string.Empty;
        }

        /// <summary>
        /// Both separators are always written, so a null dataName leaves a trailing '/'.
        /// </summary>
        public static string CreateString(T actionType, string cacheName, string? dataName = null)
        {
            return CreateString(actionType) + "/" + cacheName + "/" + dataName;
        }

        public static string CreateString(string action, string cacheName, string? dataName = null)
        {
            return action + "/" + cacheName + "/" + dataName;
        }

        public override string ToString()
        {
            return CreateString(CommandType, CacheName, DataName);
        }

        /// <summary>
        /// Rebuilds this instance's cache and data names under another action and does not change
        /// the instance.
        /// </summary>
        public string ToString(CacheEventType actionType)
        {
            return CreateString(CreateString(actionType), CacheName, DataName);
        }

        public string ToString(CacheActionType actionType)
        {
            return CreateString(CreateString(actionType), CacheName, DataName);
        }

        /// <summary>
        /// Splits at the first '?'. With none, the input returns whole and properties is null;
        /// otherwise keys keep their case and keyless entries are skipped.
        /// </summary>
        public static string ExtractProperties(string inputString, out Dictionary<string, string>? properties)
        {
            int indexOfChar = inputString.IndexOf('?');
            properties = null;
            if (indexOfChar == -1)
            {
                return inputString;
            }
            string queryString = inputString.Substring(indexOfChar + 1);
            System.Collections.Specialized.NameValueCollection values = System.Web.HttpUtility.ParseQueryString(queryString);
            properties = new Dictionary<string, string>();
            foreach (string? key in values.AllKeys)
            {
                if (key == null)
                {
                    continue;
                }
                properties.Add(key, values[key]!);
            }
            return inputString.Substring(0, indexOfChar);
        }
    }
}
