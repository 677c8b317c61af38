/*
 * Holds recent event-log records so the polling pipeline can pair each source with the record
 * nearest its timestamp. Records whose b flag is set are appended from the log subscription
 * callback. TryRemoveMatch removes and returns the first record matching by exact time, then one
 * within 1.5 s, then one with the same minute and second. syncLock guards the list, the prune time
 * and the drop count, because the callback and the polling thread both touch them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

internal sealed class EventRecordBuffer : EventDispatcher
{
	private readonly object syncLock;
	private readonly List<EventItem> records;
	private DateTime lastPruneTime;
	private int droppedCount;

	protected override string LogPrefix
	{
		get { return ResourceStrings.bj(24632); }
	}

	internal EventRecordBuffer(dw owner) : base(owner)
	{
		this.syncLock = new object();
		this.records = new List<EventItem>();
		this.lastPruneTime = DateTime.Now;
	}
	protected override void SubscribeEvents()
	{
		LogChannelHolder.a.ae += new EventHandler<EventRecordWrittenEventArgs>(this.OnEventRecordWritten);
	}

	private void OnEventRecordWritten(object sender, EventRecordWrittenEventArgs e)
	{
		try
		{
			EventItem item = new EventItem(e.EventRecord);
			if (item.b)
			{
				lock (this.syncLock)
				{
					this.records.Add(item);
					// Pruning runs at most once a minute, so between runs the list can hold
					// records older than five minutes.
					this.PruneStale();
					// Adding and then trimming keeps the list at 9999 entries once it is full:
					// each new record drops the earliest one added.
					this.TrimOverflow();
				}
			}
		}
		catch (Exception ex)
		{
			Log.j(string.Format(ResourceStrings.bj(24604), this.LogPrefix, ex));
			ErrorReporter.bz_.a(ex, null);
		}
	}

	public bool TryRemoveMatch(ia source, out EventItem match)
	{
		bool found = false;
		var matchers = new RecordMatchers();
		matchers.target = source;
		match = null;
		try
		{
			lock (this.syncLock)
			{
				this.PruneStale();
				if (this.records.Count >= 1)
				{
					match = this.records.FirstOrDefault(matchers.MatchesExactTime);
					if (match != null)
					{
						this.records.Remove(match);
						found = true;
					}
					else
					{
						match = this.records.FirstOrDefault(matchers.IsWithinTolerance);
						if (match != null)
						{
							this.records.Remove(match);
							found = true;
						}
						else
						{
							match = this.records.FirstOrDefault(matchers.MatchesSameSecond);
							if (match != null)
							{
								this.records.Remove(match);
								found = true;
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			Log.j(string.Format(ResourceStrings.bj(25004), this.LogPrefix, ex));
			ErrorReporter.bz_.a(ex, null);
		}
		return found;
	}

	private void PruneStale()
	{
		var filter = new StaleRecordFilter();
		filter.now = DateTime.Now;
		TimeSpan elapsed = filter.now - this.lastPruneTime;
		if (elapsed.TotalMinutes < 1.0)
		{
			return;
		}
		this.records.RemoveAll(filter.IsOlderThanFiveMinutes);
		this.lastPruneTime = filter.now;
	}

	private void TrimOverflow()
	{
		if (this.records.Count < 10000)
		{
			return;
		}
		this.records.RemoveAt(0);
		this.droppedCount++;
		// Logs on the first drop and then on every 1000th (1000, 2000, ...).
		if (this.droppedCount % 1000 == 0 || 1 == this.droppedCount)
		{
			Log.j(this.LogPrefix + ResourceStrings.bj(26186) + string.Format(ResourceStrings.bj(26488), this.droppedCount));
		}
	}

	private sealed class RecordMatchers
	{
		public ia target;

		internal bool MatchesExactTime(EventItem item)
		{
			return item.o == target.ae_;
		}

		internal bool IsWithinTolerance(EventItem item)
		{
			var difference = item.o - target.ae_;
			// Duration makes the tolerance two-sided: 10:00:01.0 against 10:00:02.4 differs by
			// 1400 ms and matches.
			difference = difference.Duration();
			return difference.TotalMilliseconds <= 1500.0;
		}

		internal bool MatchesSameSecond(EventItem item)
		{
			// Hour and date are ignored, so 10:07:15 matches 11:07:15.
			return item.o.Minute == target.ae_.Minute && item.o.Second == target.ae_.Second;
		}
	}

	private sealed class StaleRecordFilter
	{
		public DateTime now;

		internal bool IsOlderThanFiveMinutes(EventItem item)
		{
			var age = now - item.o;
			// Age is absolute, so records stamped more than five minutes in the future are removed
			// too.
			age = age.Duration();
			return age.TotalMinutes > 5.0;
		}
	}
}
