/*
 * Turns event-log records and text lines into Alert objects by regex matching, and defines a base
 * for packet monitors that run on a background thread and raise events for matching flows.
 * RecordBase and KindParser set IsEnabled and Details only when a pattern yields an Alert, so
 * callers should check IsEnabled before reading Details. Provider subclasses supply ExecuteLoop
 * and hand each flow to Dispatch, which filters by the configured protocols and ports before
 * invoking whichever handlers are attached.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

internal sealed class RecordBase : EventRecordInfo, IStatusSource
{
	private static readonly Regex pattern = new Regex(StringTable.bj(10178), RegexOptions.Compiled);

	private bool isEnabled;
	private Alert details;

	public bool IsEnabled
	{
		get { return isEnabled; }
		private set { isEnabled = value; }
	}

	public Alert Details
	{
		get { return details; }
		private set { details = value; }
	}

	public RecordBase(EventRecord record) : base(record)
	{
        // Only records with at least one field are parsed; otherwise IsEnabled stays false and
        // Details stays null.
        if (Fields.Count > 0)
        {
            if (TryParse(Fields[StringTable.bj(10194)], pattern, out Alert t))
            {
                Details = t;
                IsEnabled = true;
            }
        }
	}

	private static bool TryParse(string a, Regex b, out Alert c)
	{
		c = null;
		var t = b.Match(a);

		// Groups[0] is the whole match, so Count > 3 means at least three capture groups, read as
		// label, address and URL in that order.
		if (t.Success && t.Groups.Count > 3)
		{
			c = new Alert
			{
				Label = t.Groups[1].Value,
				Kind = IpAddressRange.Parse(t.Groups[2].Value),
				Url = t.Groups[3].Value
			};
		}

		return t.Success && null != c;
	}
} // RecordBase

internal sealed class KindParser : IStatusSource
{
	private static readonly Regex primaryPattern = new Regex(StringTable.bj(9471), RegexOptions.Compiled);

	private bool isEnabled;
	private Alert details;

	public bool IsEnabled
	{
		get { return isEnabled; }
		private set { isEnabled = value; }
	}

	public Alert Details
	{
		get { return details; }
		private set { details = value; }
	}

	private static readonly Regex[] patterns = new Regex[]
	{
		new Regex(StringTable.bj(9514), RegexOptions.Compiled),
		new Regex(StringTable.bj(9640), RegexOptions.Compiled),
		new Regex(StringTable.bj(8759), RegexOptions.Compiled)
	};

	public KindParser(string a)
	{
        MatchState ae = new MatchState { Input = a };

        if (TryParse(ae.Input, Category2.Value5, primaryPattern, out ae.Result))
		{
			Details = ae.Result;
			IsEnabled = true;
		}

		// Details is copied from the primary match first, because each TryMatch call resets Result
		// to null on failure. Any stops at the first pattern that matches, in array order, and a
		// match here overwrites the primary result.
		if (patterns.Any(ae.TryMatch))
		{
			Details = ae.Result;
			IsEnabled = true;
		}
	}

	private sealed class MatchState
	{
		public string Input;
		public Alert Result;

		internal bool TryMatch(Regex a)
		{
			// Because Result is passed by out, it is reset on every attempt, so after Any returns
			// true it holds the Alert from the pattern that matched.
			return TryParse(Input, Category2.Value4, a, out this.Result);
		}
	} // MatchState

	private static bool TryParse(string a, Category2 b, Regex c, out Alert d)
	{
		d = null;
		var hp = c.Match(a);

		// Here group 1 is the URL and group 2 the address, the reverse of RecordBase; the label
		// comes from StatusOptions for the given category.
		if (hp.Success && hp.Groups.Count > 2)
		{
			d = new Alert
			{
				Label = StatusOptions.Instance[b],
				Url = hp.Groups[1].Value,
				Kind = IpAddressRange.Parse(hp.Groups[2].Value)
			};
		}

		return hp.Success && null != d;
	}
} // KindParser

internal sealed class DataEventArgs : RecordArgs
{
	internal System.IO.MemoryStream Data;
}

internal abstract class Provider : ActiveMonitorBase
{
	internal EventHandler<StatusArgs> RecordReceived;
	internal EventHandler<DataEventArgs> DataReceived;
	internal EventHandler<FlagArgs> ConnectionEvent;
	internal Action<FlowInfo> PacketDropped;
	private readonly bool usesPortFilter;

  protected abstract void ExecuteLoop();
	protected abstract string Title { get; }
	protected override string DisplayName => Title;
	protected bool UsesPortFilter => usesPortFilter;
	internal Provider(SettingsBase a, bool b = false) : base(a) => this.usesPortFilter = b;

	protected override string Description => $"{DisplayName}{StringTable.bj(8997)}{ProtocolNames}{StringTable.bj(9079)}{UShortListText.ToCsv(Host.Ports)}";
	private string ProtocolNames => string.Join(StringTable.bj(9073), Host.Protocols.Select(t => t.ToString().ToLowerInvariant()));
	protected override void Activate()
	{
		// Activate returns at once, and as a background thread the loop does not keep the process
		// alive.
		new Thread(ExecuteLoop)
		{
			IsBackground = true
		}.Start();
	}

	protected bool HasPort(ushort a)
	{
		return Host.Ports.Contains(a);
	}

	protected void Dispatch(FlowInfo flow)
	{
		try
		{
			if (false == Host.Protocols.Contains(flow.o)) return;

			// With port filtering, a flow whose m or n is a watched port goes to PacketDropped,
			// before the stricter check on m alone.
			if (UsesPortFilter && (HasPort(flow.m) || HasPort(flow.n)))
				PacketDropped?.Invoke(flow);
			if (false == HasPort(flow.m)) return;

			// Payload events fire only when t is positive, while TCP connection events also fire
			// when p is set: with t = 0 and p true, only ConnectionEvent is raised.
			if (flow.t > 0)
			{
				RecordReceived?.Invoke(this, new StatusArgs { Label = flow.c(), Kind = new IpAddressRange(flow.l) });
				DataReceived?.Invoke(this, new DataEventArgs { Data = flow.d(), Kind = new IpAddressRange(flow.l) });
			}

			if (ProtocolType.Tcp == flow.o && (flow.t > 0 || flow.p))
				ConnectionEvent?.Invoke(this, new FlagArgs { IsSet = flow.p, Kind = new IpAddressRange(flow.l) });
		}
		catch (Exception t)
		{
			// Exceptions from handlers or flow accessors are logged with the display name and
			// swallowed, so Dispatch never throws to its caller.
			Logger.j(string.Format(StringTable.bj(9198), DisplayName, t));
		}
	}
} // Provider
