using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

internal abstract class EventLogMonitor3 : StartableBase
{
    private readonly string logName;
    private readonly int[] eventIds;
    private readonly RecordDeduplicator deduplicator = new RecordDeduplicator();
    private EventLogWatcher watcher;
    public EventHandler<EventRecordWrittenEventArgs> RecordWritten;

    public EventLogMonitor3(string logName, int[] eventIds)
    {
        this.logName = logName;
        this.eventIds = eventIds;
        // Start2 runs inside the base constructor, before any derived constructor body or object
        // initializer; RecordWritten is still null if events arrive that early.
        this.Start2();
    }

    protected override void Activate()
    {
        // The query text is built from the event IDs, so an empty ID array leaves nothing to join
        // between the fixed prefix and suffix.
        EventLogQuery query = new EventLogQuery(this.logName, PathType.LogName, StringTable.bj(9410) + JoinEventIds(this.eventIds) + StringTable.bj(9468));
        this.watcher = new EventLogWatcher(query)
        {
            Enabled = true
        };
        this.watcher.EventRecordWritten += this.OnEventRecordWritten;
    }

    private static string JoinEventIds(int[] ids)
    {
        return string.Join(StringTable.bj(9517), ((IEnumerable<int>) ids).Select<int, string>((Func<int, string>) (id => string.Format(StringTable.bj(8858), (object) id))));
    }

    /// <summary>
    /// Handler exceptions are logged here and never propagate to the watcher.
    /// </summary>
    private void OnEventRecordWritten(object sender, EventRecordWrittenEventArgs e)
    {
      try
      {
        EventRecordInfo record = new EventRecordInfo(e.EventRecord);
        int num1;
        // Records that are not recent are dropped before the duplicate check, so they never reach
        // handlers or the deduplicator.
        if (!record.IsRecent)
          num1 = 0;
        else
          num1 = 1;
        if (num1 == 0)
          return;
        int num2;
        if (this.deduplicator.IsRemembered(record))
          num2 = 0;
        else
          num2 = 1;
        if (num2 == 0)
          return;
        EventHandler<EventRecordWrittenEventArgs> handler = this.RecordWritten;
        if (handler != null)
          handler(sender, e);
        // The record is remembered only after handlers run, so if a handler throws, the record is
        // never marked and a repeat of it can fire again.
        this.deduplicator.RememberRecord(record);
      }
      catch (Exception ex)
      {
        Logger.j(string.Format(StringTable.bj(9611), (object) this.DisplayName, (object) ex));
      }
    }
}
