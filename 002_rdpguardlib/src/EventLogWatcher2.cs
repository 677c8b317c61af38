using System;
using System.Diagnostics.Eventing.Reader;

/// <summary>
/// Reads events 1309 and 1316, and raises RecordWritten with the address found when the record's
/// fields pass the configured conditions.
/// </summary>
internal sealed class EventLogWatcher2 : ActiveMonitorBase
{
	internal EventHandler<PayloadEnvelope> RecordWritten;

	private KeyValueResolver fieldFilter;

	protected override string DisplayName => StringTable.Get(50488);

	internal EventLogWatcher2(DetailRecord a) : base(a)
	{
		fieldFilter = new KeyValueResolver(a.Conditions);
	}

	protected override void Activate()
	{
		new GenericEventMonitor(new int[] { 1309, 1316 })
		{
			RecordWritten = OnRecordWritten
		}.Start();
	}

	private void OnRecordWritten(object a, EventRecordWrittenEventArgs b)
	{
		// Errors are logged and reported here so one bad record does not stop the event
		// subscription.
		try
		{
			if (TryGetAddress(b.EventRecord, out var a2))
			{
				RaiseAddress(RecordWritten, a2, "", "", null);
			}
		}
		catch (Exception ex)
		{
			Logger.Error(string.Format(StringTable.Get(50514), DisplayName, ex));
			Diagnostics2.Current.Report(ex, null);
		}
	}

	private bool TryGetAddress(EventRecord a, out IpAddressRange b)
	{
		b = IpAddressRange.Empty;
		EventRecordInfo a2 = new EventRecordInfo(a);
		// Records with 21 fields or fewer are ignored without a lookup.
		if (a2.Fields.Count > 21)
		{
			if (fieldFilter.Matches(a2.Fields))
			{
				b = ExtractAddress(a2);
			}

			// An unmatched or unparsable record leaves Empty, which yields false.
			return b.IsValid;
		}

		return false;
	}

	private IpAddressRange ExtractAddress(EventRecordInfo a)
	{
		switch (a.EventId)
		{
		case 1309:
			return IpAddressRange.Parse(a.Fields[StringTable.Get(50555)]);
		case 1316:
			return IpAddressRange.Parse(a.Fields[StringTable.Get(50534)]);
		}

		// Reached only for an event id outside the two that are subscribed.
		Logger.Error(DisplayName + StringTable.Get(50529));
		return IpAddressRange.Empty;
	}
}
