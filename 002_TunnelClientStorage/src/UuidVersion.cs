/*
 * Mutable data holder pairing a UUID string with a version string, both unvalidated.
 */
using System;

namespace TunnelClient.Storage
{
    public class UuidVersion
    {
        public String Uuid { get; set; }
        public String Version { get; set; }
    }
}
