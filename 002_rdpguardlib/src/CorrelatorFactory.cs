using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Remembers when connections from which address reached the watched ports, so that EventCorrelator
/// can give a failed logon without an address the address of the connection made at the same time
/// (b: the newest connection seen within 1.5 s of the logon). a(settings) picks the packet source
/// from the Kind setting (LocalSource: raw sockets, RemoteSource: packet capture); a() starts it, and
/// each new TCP connection (SYN) it reports is added through Add.
/// </summary>
internal abstract class CorrelatorFactory
{
    private readonly List<KeyValuePair<DateTime, IpAddressRange>> connections = new List<KeyValuePair<DateTime, IpAddressRange>>();

    protected readonly ServiceSettings settings;

    /// <summary>
    /// The packet source, set by the derived constructor.
    /// </summary>
    protected Provider au;

    private bool started;

    protected CorrelatorFactory(ServiceSettings settings)
    {
        this.settings = settings;
    }

    protected abstract string SourceLabel { get; }

    /// <summary>
    /// Any Kind other than Neutral or Positive throws, as in CollectorFactory.
    /// </summary>
    public static CorrelatorFactory a(ServiceSettings settings)
    {
        switch (settings.Kind)
        {
            case Tristate.Neutral: return new LocalSource(settings);
            case Tristate.Positive: return new RemoteSource(settings);
        }

        throw new NotImplementedException(StringTable.Get(2959));
    }

    public void a()
    {
        if (started)
        {
            return;
        }
        started = true;
        au.ConnectionEvent += (sender, e) =>
        {
            if (e.IsSet)
            {
                Add(DateTime.Now, e.Kind);
            }
        };
        Logger.Info(SourceLabel);
        au.Start2();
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
            return address != null && address.IsValid;
        }
    }
}
