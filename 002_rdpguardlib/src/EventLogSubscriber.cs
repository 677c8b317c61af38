/*
 * Listens for two kinds of event-log records and turns each accepted one into a ConfigEntry handed
 * to the inherited b method along with bo. SubscribeAll starts both subscriptions, each wired to
 * its own handler. Each handler wraps the record in a view, checks the view's flag, drops records
 * that the ChannelFilter matches, and logs and reports any exception.
 */
using System;
using System.Diagnostics.Eventing.Reader;

internal sealed class EventLogSubscriber : EventDispatcher
{
    protected override string SourceName => ResourceStrings.bj(25445);

    internal EventLogSubscriber(SubscriberConfig config) : base(config)
	{
		j = new ChannelFilter(config.a);
	}

	protected override void SubscribeAll()
	{
        new FirstRecordSubscription() { ae = this.OnFirstRecordWritten }.a();
        new SecondRecordSubscription() { ae = this.OnSecondRecordWritten }.a();
	}

	private bool IsFiltered(QueuedEventInfo info)
	{
		// A record passes when the filter does not match info.p; only dropped records are logged.
		if (!j.a(info.p))
		{
			return false;
		}
		Log.i(string.Format(ResourceStrings.bj(25535), info.m));
		return true;
	}

	private void OnFirstRecordWritten(object sender, EventRecordWrittenEventArgs e)
	{
		try
		{
			EventRecordView view = new EventRecordView(e.EventRecord);
			if (view.e_ && !this.IsFiltered(view))
			{
				this.b(bo, new ConfigEntry
				{
					ajf = view.a,
					j = ((QueuedEventInfo)view).b
				});
			}
		}
		catch (Exception exc)
		{
			// Catching here keeps a failure from escaping the event callback.
			Log.j(string.Format(ResourceStrings.bj(29302), SourceName, exc));
			ErrorReporter.bz_.a(exc, null);
		}
	}

	private void OnSecondRecordWritten(object sender, EventRecordWrittenEventArgs e)
	{
		try
		{
			EventRecordDetails details = new EventRecordDetails(e.EventRecord);
			if (details.a && !this.IsFiltered(details))
			{
				// The looked-up text is placed between two resource strings to build ajj.
				string str = EventCodeTable.b[details.b];
				this.b(bo, new ConfigEntry
				{
					ajf = ((QueuedEventInfo)details).a,
					j = ((QueuedEventInfo)details).b,
					ajj = ResourceStrings.bj(29439) + str + ResourceStrings.bj(29404)
				});
			}
		}
		catch (Exception exc)
		{
			Log.j(string.Format(ResourceStrings.bj(29498), SourceName, exc));
			ErrorReporter.bz_.a(exc, null);
		}
	}
}
