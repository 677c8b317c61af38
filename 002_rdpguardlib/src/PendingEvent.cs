/*
 * Holds read-only references to an alert sample, a CacheEntry2 and a timestamp, all set once by
 * the constructor.
 */
using System;

sealed class PendingEvent
{
    public readonly Alert Sample;

    public readonly CacheEntry2 Options;

    public readonly DateTime Timestamp;

    public PendingEvent(Alert sample, CacheEntry2 options, DateTime timestamp)
    {
        Sample = sample;
        Options = options;
        Timestamp = timestamp;
    }
}
