/*
 * Declares members a firewall service exposes; GetPolicy's force defaults to false, and
 * BuildFilter's protocol and ports default to null.
 */
using System;

interface IFirewallService
{
    DateTime Timestamp { get; }

    PendingRequest GetPolicy(bool force = false);

    Bucket FindRule(string name);

    string BuildFilter(string name, string description, Bucket bucket, bool enabled, string protocol = null, string ports = null);

    void ApplyRule(Record record, bool enabled);
}
