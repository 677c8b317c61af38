/*
 * Listens for event 100 through a GenericEventMonitor. For records from either of two providers,
 * it pulls one named data field, matches it, and passes the built entries together with the
 * connections to Exceptions.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Text.RegularExpressions;

internal sealed class EventRecordWatcher : ConfigWorkerBase
{
	internal EventRecordWatcher(ScanSettings settings) : base(settings)
	{
	}

	protected override String DisplayName
	{
		get
		{
			return StringTable.Get(2585);
		}
	}

	protected override void Initialize()
	{
	}

	protected override void Start()
	{
		base.Start();
		new GenericEventMonitor(new Int32[] { 100 }) { RecordWritten = new EventHandler<EventRecordWrittenEventArgs>(this.HandleEvent) }.Start2();
	}

	private void HandleEvent(Object sender, EventRecordWrittenEventArgs e)
	{
		try
		{
			// Upper-casing makes the provider comparison ignore case. A null provider stays null
			// and matches neither value.
			String provider = e.EventRecord.ProviderName?.ToUpperInvariant();
			if ((StringTable.Get(61936) == provider || StringTable.Get(65027) == provider) && new EventRecordInfo(e.EventRecord).Fields.TryGetValue(StringTable.Get(65525), out String from))
			{
				if (this.TryMatch(from, out Match fromMatches))
				{
					this.Exceptions(this.connections, this.BuildEntries(fromMatches));
				}
			}
		}
		catch (Exception eventProcessingException)
		{
			// Errors are logged and reported here, so no exception leaves the event callback.
			Logger.Error(String.Format(StringTable.Get(65527), DisplayName, eventProcessingException));
			Diagnostics2.Current.Report(eventProcessingException, null);
		}
	}
}
