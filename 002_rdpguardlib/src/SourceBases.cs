using System;
using System.Collections.Generic;
using System.Linq;

// Bases and contracts that files of this folder name but that are not in the tree. Each holds only
// the members its users call.

/// <summary>
/// One parsed log line: its named fields and the address it names (LoginRecord).
/// </summary>
internal interface IRecord
{
    IReadOnlyDictionary<string, string> Fields { get; }

    IpAddressRange GetAddress(bool isExtendedIpV6Supported, bool includePort);
}

/// <summary>
/// A source that turns the lines it has read into records (DirectoryRecordSource).
/// </summary>
internal interface IRecordSource
{
    IRecord[] GetRecords();
}

/// <summary>
/// A log folder and the regular expression its file names must match; a subclass decides which
/// values it lets through (ExclusionRule).
/// </summary>
internal abstract class LogFileFilter
{
    protected LogFileFilter(string folder, string filePattern)
    {
        Folder = folder;
        FilePattern = filePattern;
    }

    public string Folder { get; }

    public string FilePattern { get; }

    protected abstract bool IsAllowed(string value);
}

/// <summary>
/// A SIP engine that reads both directions of the SIP ports' traffic through one provider
/// (Connection, started with its port filter on): each packet goes to a SipMessageRouter for the
/// listening addresses (this machine's, or the settings' rules when AutoStart is off) and the SIP
/// ports, which reports each request's result with its client's address.
/// </summary>
internal abstract class EventedTransport : CounterMonitor
{
    protected EventedTransport(SipTransport transport) : base(transport)
    {
    }

    protected abstract Provider Connection { get; }

    protected abstract string Name { get; }

    protected override string DisplayName => Name;

    protected override void Activate()
    {
        // The router takes IPv4 addresses.
        var addresses = (Host.AutoStart ? DeviceValidator.LocalAddresses : Host.Rules).Where(r => !r.IsIPv6 && !r.IsRange).Select(r => (uint)r.Start.Low);
        var router = new SipMessageRouter(addresses, Host.Ports, Report);
        Connection.PacketDropped = flow => router.ProcessIncoming(flow, DateTime.Now);
        Connection.Start2();
    }
}

internal static class IpAddressText
{
    /// <summary>
    /// True when the text is an IPv4 or IPv6 address.
    /// </summary>
    public static bool IsValid(string value) => System.Net.IPAddress.TryParse(value ?? string.Empty, out _);
}

/// <summary>
/// Passes an event of a worker on to this part's own listeners.
/// </summary>
internal interface IEventRouter
{
    void Route(EventHandler<PayloadEnvelope> handler, PayloadEnvelope args);
}

/// <summary>
/// A tracker relay that listens to one shared worker (EventBinder): on start it attaches its handlers
/// in SubscribeEvents, and they route the worker's events to the session's.
/// </summary>
internal abstract class ModuleBase : SipSessionBase, IEventRouter
{
    protected ModuleBase(TrackerSettings context) : base(context)
    {
    }

    protected SettingsBase Context => Host;

    protected abstract string Name { get; }

    protected override string DisplayName => Name;

    protected abstract void SubscribeEvents();

    protected override void Start() => SubscribeEvents();

    void IEventRouter.Route(EventHandler<PayloadEnvelope> handler, PayloadEnvelope args) => Dispatch(handler, args);
}
