using System;

namespace Configuration
{
    /// <summary>
    /// Properties of a probe's target endpoint (Endpoint.Flags).
    /// </summary>
    [Flags]
    public enum AddressFlags
    {
        None = 0,
        Wildcard = 1,
        Resolved = 2,
        Reachable = 4,
        Local = 8,
        Verified = 16,
        Blocked = 32,
        Reserved = 64
    }
}
