/*
 * Watches Windows logon activity and hands each recognised event to the base class as a
 * BlockEntry, through one of two modes chosen in the constructor. When ad_.x[0] is empty, it
 * subscribes to event ID 1035, and OnEventRecordWritten reads the source address from each record.
 * Otherwise it builds a QueryOptions over the Security and LocalSessionManager channels, and
 * PollLoop queries it once a second. PollLoop sorts each returned item by lower-cased text tests
 * on its message and passes it on with one of four keys (akv, aky, akw, akx).
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

internal sealed class EventLogMonitor : WorkerBase
{
	// constant
	protected override string DisplayName { get { return "monitor.wef"; } }

	// overrides
	protected override string Description { get { return this.DisplayName + "[" + (this.akz != null ? this.akz.j : "*"); } }

	// constructor
	internal EventLogMonitor(HostContext a)
	: base(a)
	{
		// The empty-or-non-empty value of ad_.x[0] picks the mode, so akz stays null in
		// subscription mode.
		if (string.IsNullOrEmpty(ad_.x[0]))
		{
			// The subscription object is not stored in a field, and records arrive through
			// OnEventRecordWritten.
			new EventSubscription(new[] { 1035 }) { alb = this.OnEventRecordWritten }.a();
			this.at = false;
			return;
		}
		// Only items from the "eventlog" source type and these two channels are requested.
		this.akz = new QueryOptions(ad_.x[0]) { apa = new[] { "eventlog" }, apb = new[] { "Security", "TerminalServices-LocalSessionManager/Operational" } };
	}

	// overrides
	protected override void PollLoop()
	{
		try
		{
			while (true)
			{ // thread loop
				// The sleep comes before the query, so the first poll runs one second after the
				// loop starts.
				System.Threading.Thread.Sleep(1000);
				ItemRequest[] a = this.akz.a();
				int g = 0;
				while (g < a.Length)
				{ // foreach new event...
					ItemRequest b = a[g];
					try
					{
						// This test stands apart from the else-if chain below, so a registry item
						// is also classified. For example, "registry-key:
						// System\CurrentControlSet\Control\Terminal Server" also matches
						// IsTerminalServerEvent and goes to akv.
						if (this.IsRegistryEvent(b))
						{ // registry
							this.HandleRegistryEvent(b);
						}
						var c = new BlockEntry() { abp = b.j, j = this.f(b.l) };
						// The first matching test wins, so a message that starts with
						// "lsa-connection-success" and also contains " 4624 " goes to aky, not
						// akw.
						if (this.IsTerminalServerEvent(b))
						{
							this.b(akv, c);
						}
						else if (this.IsLsaSuccessEvent(b))
						{
							this.b(aky, c);
						}
						else if (this.IsLogonEvent(b))
						{
							this.b(akw, c);
						}
						else if (this.IsFailureEvent(b))
						{
							this.b(akx, c);
						}
					}
					catch (Exception ex)
					{   // an invalid event should not stall monitoring...
						// A failure on one item is logged and the loop moves on to the next item.
						Logger.j(string.Format("{0}: unable to parse event {1} ({2})", DisplayName, b, ex));

					}
					++g;
				}
			}
		}
		catch (Exception ex)
		{
			// An exception outside the per-item catch ends the loop for good, and polling stops.
			ErrorHandler.bs_.a(ex);
		}
	}

	// internal
	private bool IsRegistryEvent(ItemRequest a)
	{
		var b = a.m.ToLowerInvariant();
		return b.StartsWith("registry-key");
	}

	// internal
	private void HandleRegistryEvent(ItemRequest a)
	{
		// Cuts the 13-character "registry-key:" prefix from the original message, so a message
		// shorter than 13 characters throws here, and PollLoop catches it.
		var b = a.m.Substring("registry-key:".Length).Trim();
		this.e(a.l, b);
	}

	// internal
	private bool IsTerminalServerEvent(ItemRequest a)
	{
		var b = a.m.ToLowerInvariant();
		return b.Contains("system\\currentcontrolset\\control\\terminal server");
	}

	// internal
	private bool IsLsaSuccessEvent(ItemRequest a)
	{
		var b = a.m.ToLowerInvariant();
		return b.StartsWith("lsa-connection-success");
	}

	// internal
	private bool IsLogonEvent(ItemRequest a)
	{
		var b = a.m.ToLowerInvariant();
		// The spaces on both sides make this match only the standalone token, so "14624" or
		// "46240" do not match.
		return b.Contains(" 4624 "); // connection
	}

	// internal
	private bool IsFailureEvent(ItemRequest a)
	{
		// Both strings of a pair must appear in the lower-cased message, so the table entries must
		// be written in lower case to match.
		var _a = from b in wef_security_service_failure_messages where a.m.ToLowerInvariant().Contains(b.Item1) && a.m.ToLowerInvariant().Contains(b.Item2) select b;
		return _a.Any();
	}

	// internal
	private void OnEventRecordWritten(object a, EventRecordWrittenEventArgs b)
	{	// on thread of EventLogWatcher
		try
		{
			// Always reports with key akv and empty strings; records that ParseSourceAddress
			// rejects arrive as DeliveryTarget.dj_.
			this.a(akv, this.ParseSourceAddress(b.EventRecord), "", "", null);
		}
		catch (Exception ex)
		{ // monitoring should not stall...
			Logger.j(string.Format("{0}: unable to deliver event {1}", DisplayName, ex));
			ErrorHandler.bs_.a(ex);
		}
	}

	// internal
	private DeliveryTarget ParseSourceAddress(EventRecord a)
	{	// parse connection source address
		// Only records at level 3 (Warning in Windows event levels) go on. Level.Value throws when
		// the level is missing, and the caller's catch logs that.
		if (3 != a.Level.Value)
		{ // non-error event...?
			return DeliveryTarget.dj_;
		}
		if (!a.ProviderName.ToUpperInvariant().Contains("TerminalServices-LocalSessionManager".ToUpperInvariant()))
		{ // unsupported event
			return DeliveryTarget.dj_;
		}
		var b = new EventPropertyReader(a);
		// Needs at least four properties before it reads "Name" and "Data".
		if (b.p.Count < 4)
		{ // unsupported or invalid event
			return DeliveryTarget.dj_;
		}
		// An exact, case-sensitive comparison of the property named "Name".
		if ("Source Network Address" != b.p["Name"])
		{ // not required event
			return DeliveryTarget.dj_;
		}
		return DeliveryTarget.i(b.p["Data"]);
	}

	// constant
	private static Tuple<string,string>[] wef_security_service_failure_messages = new Tuple<string,string>[]{
		new Tuple<string, string>("failed logon", "network account logon"),
		new Tuple<string, string>("a", "network account logon")
	};
}
