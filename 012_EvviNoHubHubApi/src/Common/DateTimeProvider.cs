/*
 * Exposes current local, UTC and offset time behind an interface so callers can substitute it.
 */
using System;

namespace EvviNo.Hub.HubApi.Common
{
    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime Now => DateTime.Now;

        public DateTime UtcNow => DateTime.UtcNow;

        public DateTimeOffset NowOffset => DateTimeOffset.Now;
    }
}
