/*
 * Exposes local, UTC and offset-carrying readings of the current time.
 */
using System;

namespace EvviNo.Hub.HubApi.Common
{
    public interface IDateTimeProvider
    {
        DateTime Now { get; }

        DateTime UtcNow { get; }

        DateTimeOffset NowOffset { get; }
    }
}
