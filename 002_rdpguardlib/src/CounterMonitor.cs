using System;

/// <summary>
/// The SIP engine (slot 10). SipMessageRouter pairs each request to this machine's SIP ports with its
/// final response: a failed one raises PrimaryDetected for a registration (REGISTER) and
/// SecondaryDetected for any other method, a successful one with credentials PrimaryCleared or
/// SecondaryCleared. Create picks the packet source from the Kind setting, as the other traffic
/// engines do: raw sockets (SocketHolder) for Neutral, packet capture (ContextHolder) for Positive.
/// </summary>
internal abstract class CounterMonitor : ActiveMonitorBase
{
    public EventHandler<PayloadEnvelope> PrimaryDetected;

    public EventHandler<PayloadEnvelope> PrimaryCleared;

    public EventHandler<PayloadEnvelope> SecondaryDetected;

    public EventHandler<PayloadEnvelope> SecondaryCleared;

    protected CounterMonitor(SipTransport settings) : base(settings)
    {
    }

    public static CounterMonitor Create(SipTransport settings)
    {
        switch (settings.Kind)
        {
            case Tristate.Neutral:
                return new SocketHolder(settings);
            case Tristate.Positive:
                return new ContextHolder(settings);
            default:
                throw new NotImplementedException("no implementation for kind: " + (int)settings.Kind);
        }
    }

    protected void Report(ResponseHeader request, uint client, bool success)
    {
        var registration = string.Equals(request.o, "REGISTER", StringComparison.OrdinalIgnoreCase);
        var handler = success ? (registration ? PrimaryCleared : SecondaryCleared) : (registration ? PrimaryDetected : SecondaryDetected);
        RaiseAddress(handler, new IpAddressRange(client), string.Empty, string.Empty, null);
    }
}

/// <summary>
/// SIP traffic read from raw sockets on the listening addresses, both directions (ContextHolder's
/// counterpart for the Neutral kind).
/// </summary>
internal sealed class SocketHolder : EventedTransport
{
    private readonly DeviceScanTask scanTask;

    internal SocketHolder(SipTransport transport) : base(transport)
    {
        scanTask = new DeviceScanTask(transport, true);
    }

    protected override Provider Connection => scanTask;

    protected override string Name => Host.TypeName;
}
