using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Remembers when connections from which address reached the watched ports, so that EventCorrelator
/// can give a failed logon without an address the address of the connection made at the same time
/// (b: the newest connection seen within 1.5 s of the logon). a starts collecting; connections are
/// reported through Add by the packet source. No packet source is joined to it in this build.
/// </summary>
internal sealed class CorrelatorFactory
{
    private readonly List<KeyValuePair<DateTime, IpAddressRange>> connections = new List<KeyValuePair<DateTime, IpAddressRange>>();

    private readonly ServiceSettings settings;

    private bool started;

    private CorrelatorFactory(ServiceSettings settings)
    {
        this.settings = settings;
    }

    public static CorrelatorFactory a(ServiceSettings settings) => new CorrelatorFactory(settings);

    public void a()
    {
        started = true;
    }

    public void Add(DateTime time, IpAddressRange address)
    {
        if (!started)
        {
            return;
        }
        lock (connections)
        {
            connections.Add(new KeyValuePair<DateTime, IpAddressRange>(time, address));
            connections.RemoveAll(x => (DateTime.Now - x.Key).TotalMinutes > 2);
        }
    }

    public bool b(DateTime time, out IpAddressRange address)
    {
        lock (connections)
        {
            var match = connections.Where(x => (x.Key - time).Duration().TotalMilliseconds <= 1500).OrderByDescending(x => x.Key).FirstOrDefault();
            address = match.Value;
            return address != null && address.IsReversed;
        }
    }
}
