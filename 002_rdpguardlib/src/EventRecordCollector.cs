/*
 * Buffers event log records as they are written so that callers can take the one whose time best
 * matches an alarm request. The write handler and TryTakeRecord both lock syncLock, because
 * records arrive on the event callback while the monitor polls from its own thread. Entries older
 * than five minutes are purged at most once a minute. The buffer is capped at 10000 entries by
 * dropping the oldest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

internal sealed class EventRecordCollector : ComponentDispatcher
{
	private readonly object syncLock;

	private readonly List<EventEntry> records;

	private DateTime lastPurge;

	protected override string Label => StringResolver.bj(14086);

	internal EventRecordCollector(ServiceContext context) : base(context)
	{
		syncLock = new object();
		records = new List<EventEntry>();
		lastPurge = DateTime.Now;
	}

	protected override void Subscribe()
	{
		fz.a.ae += OnEventRecordWritten;
	}

	private void OnEventRecordWritten(object sender, EventRecordWrittenEventArgs e)
	{
		try
		{
			EventEntry entry = new EventEntry(e.EventRecord);
			if (!entry.b)
			{
				lock (syncLock)
				{
					PurgeStale();
					TrimToCapacity();
					records.Add(entry);
				}
			}
		}
		catch (Exception ex)
		{
			Logger.j(string.Format(StringResolver.bj(14198), Label, ex));
			ErrorReporter.bz_.a(ex);
		}
	}

	public bool TryTakeRecord(AlarmRequest request, out EventEntry record)
	{
		record = null;
		try
		{
			lock (syncLock)
			{
				PurgeStale();
				if (records.Count < 1)
				{
					record = null;
					return false;
				}
				// Matching is tried in three passes, strictest first: exact timestamp, then within
				// 1.5 s either way, then the same minute and second regardless of hour or date.
				// For example, a request at 10:04:07.200 and an entry at 10:04:08.500 differ by
				// 1.3 s and match in the second pass.
				record = records.FirstOrDefault((EventEntry entry) => entry.o == request.ae_);
				if (record != null)
				{
					records.Remove(record);
					return true;
				}
				record = records.FirstOrDefault((EventEntry entry) => (entry.o - request.ae_).Duration().TotalMilliseconds <= 1500);
				if (record != null)
				{
					records.Remove(record);
					return true;
				}
				record = records.FirstOrDefault((EventEntry entry) => entry.o.Minute == request.ae_.Minute && entry.o.Second == request.ae_.Second);
				if (record != null)
				{
					records.Remove(record);
					return true;
				}
			}
		}
		catch (Exception ex)
		{
			Logger.j(string.Format(StringResolver.bj(13502), Label, ex));
			ErrorReporter.bz_.a(ex);
		}
		return false;
	}

	private void PurgeStale()
	{
		DateTime now = DateTime.Now;
		// Because purging is throttled, an entry can outlive five minutes by up to about one more
		// minute. Duration lets entries stamped in the future be purged too.
		if ((now - lastPurge).TotalMinutes < 1.0)
		{
			return;
		}
		records.RemoveAll((EventEntry entry) => (now - entry.o).Duration().TotalMinutes > 5.0);
		lastPurge = now;
	}

	private void TrimToCapacity()
	{
		if (records.Count < 10000)
		{
			return;
		}
		// Add appends in arrival order, so index 0 is the oldest entry.
		records.RemoveAt(0);
		n++;
		// Logs on the first dropped entry and on every 1000th after it.
		if (1 == n || n % 1000 == 0)
		{
			Logger.j(Label + StringResolver.bj(13738) + string.Format(StringResolver.bj(13713), n));
		}
	}
}
