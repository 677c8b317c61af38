/*
 * Matches failed-logon records from the security event monitor with connection events grouped by
 * ActivityId, so each failure can be raised with an IpAddressRange. OnRecordWritten queues failed
 * logons in a capped queue. OnNewEvent files connection events per session in m_openingConnection.
 * Run drains the queue on its own loop: Interpret first asks the watcher by timestamp, then polls
 * for a session event within 500 ms. When the queue is idle, sessions with an id-140 event at
 * least 3 s old are raised on their own. Every 2 minutes, sessions holding an old event are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Threading;

internal sealed class EventCorrelator : WorkerBase
{
  /// <summary>
  /// Shared between the event callback and Run and guarded by locking the queue itself;
  /// OnRecordWritten caps it at 10000 entries.
  /// </summary>
  private readonly Queue<LogonEventInfo> m_eventsQueue = new Queue<LogonEventInfo>();
  private CorrelatorFactory m_watcher = null;
  /// <summary>
  /// Key is the event's ActivityId and each list keeps events in arrival order. A session leaves
  /// when it is matched, taken as stale or found too old.
  /// </summary>
  private readonly Dictionary<string, List<LogonEventInfo>> m_openingConnection = new Dictionary<string, List<LogonEventInfo>>();
  /// <summary>
  /// Set at construction, so the first sweep comes more than 2 minutes after start.
  /// </summary>
  private DateTime m_cleanOpeningConnectionTime = DateTime.Now;
  /// <summary>
  /// Used only to log the first queued record and every 1000th one after it.
  /// </summary>
  private Int32 m_eventsReceived = 0;
  private readonly EventFilter m_duplicateEventChecker;

  protected override string LogName
  {
    get { return Host.TypeName + StringTable.bj(994); }
  }

  public EventCorrelator(SettingsBase processor)
      : base(processor)
  {
    m_duplicateEventChecker = new EventFilter(((ServiceSettings)Host).Title);
  }

  protected override void OnStart()
  {
    base.OnStart();

    var processor = Host as ServiceSettings;
    m_watcher = CorrelatorFactory.a(processor);
    // Two sources feed the two collections: this handler fills the queue, and the EventLogTask
    // below fills m_openingConnection.
    SecurityEventMonitor.Instance.RecordWritten += this.OnRecordWritten;

    new EventLogTask()
    {
      RecordWritten = this.OnNewEvent
    }.Start2();

    if (processor.Enabled)
    {
      m_watcher.a();
    }
  }

  protected override void Run()
  {
    Logger.i(DisplayName + StringTable.bj(38));

    while (true)
    {
      try
      {
        LogonEventInfo eventEntry = null;
        // Only the dequeue is locked; Interpret runs outside the lock, so its sleeps of up to 1.5
        // s don't block OnRecordWritten.
        lock (m_eventsQueue)
        {
          if (m_eventsQueue.Count > 0)
          {
            eventEntry = m_eventsQueue.Dequeue();
          }
        }

        if (eventEntry != null)
        {
          Interpret(eventEntry);
        }
        else
        {
          // Stale sessions are handled only when no failed logon is waiting.
          this.ProcessStaleConnections();
          Thread.Sleep(2000);
        }

        this.CleanUpOpeningConnections();
      }
      catch (Exception e)
      {
        // Errors are logged and followed by a 1 s pause, so the loop keeps running but does not
        // spin on a repeated fault.
        Diagnostics2.cd_.a(e, null);
        Thread.Sleep(1000);
      }
    }
  }

  private void Interpret(LogonEventInfo entry)
  {
    IpAddressRange connectionType;

    // A range from the watcher takes priority, and no session lookup follows.
    if (m_watcher.b(entry.TimeCreated, out connectionType))
    {
      this.RaiseAddress(
          this.Updated,
          connectionType,
          ((EventRecordInfo)entry).Provider,
          entry.Channel,
          null);
    }
    else
    {
      // Pauses are 100, 200, 300, 400 and 500 ms, for about 1.5 s in all, giving the connection
      // event time to arrive. After the fifth miss the failure is dropped without an event.
      for (int i = 1; i <= 5; i++)
      {
        if (this.TryFindConnection(entry, out connectionType))
        {
          this.RaiseAddress(
              this.Updated,
              connectionType,
              ((EventRecordInfo)entry).Provider,
              entry.Channel,
              null);
          return;
        }

        // sleep due to i*0.1 s
        Thread.Sleep(i * 100);
      }
    }
  }

  private bool TryFindConnection(LogonEventInfo entry, out IpAddressRange range)
  {
    range = null;

    try
    {
      string key = null;

      lock (m_openingConnection)
      {
        // The first session with any event within 500 ms of the failure wins. Its range is the
        // last valid Level seen up to that event. For example, events at 0 ms (valid A) and 800 ms
        // (no Level) against a failure at 1000 ms: 1000 ms misses, 200 ms matches, and A is
        // returned.
        foreach (string sessionId in m_openingConnection.Keys)
        {
          bool found = false;
          IpAddressRange candidate = IpAddressRange.Empty;
          foreach (LogonEventInfo opening in this.m_openingConnection[sessionId])
          {
            if (((EventRecordInfo)opening).Level.IsValid)
            {
              candidate = ((EventRecordInfo)opening).Level;
            }

            // check on eventlog timestamp
            var timeDiff = entry.TimeCreated - opening.TimeCreated;
            var diff = timeDiff.Duration();

            if (diff.TotalMilliseconds < 500)
            {
              found = true;
              break;
            }
          }

          if (found)
          {
            key = sessionId;
            range = candidate;
            break;
          }
        }

        if (false == string.IsNullOrEmpty(key))
        {
          // The matched session is removed, so it cannot be paired with a later failure.
          m_openingConnection.Remove(key);
        }
      }
    }
    catch (Exception e)
    {
      Logger.j(string.Format(StringTable.bj(113), DisplayName, e));
    }

    // Stays null when no session matched; a session matched without a valid Level is removed all
    // the same.
    return null != range && range.IsValid;
  }

  private void ProcessStaleConnections()
  {
    IpAddressRange connectionType;

    do
    {
      // Drained one session per call until an invalid range comes back. Empty provider and channel
      // are passed because no logon record belongs to these.
      connectionType = this.TakeStaleConnection();

      if (connectionType.IsValid)
      {
        this.RaiseAddress(
            this.Updated,
            connectionType,
            string.Empty,
            string.Empty,
            null);
      }
    }
    while (connectionType.IsValid);
  }

  private IpAddressRange TakeStaleConnection()
  {
    IpAddressRange lastSuccessfulConnection = IpAddressRange.Empty;

    try
    {
      string key = null;

      lock (m_openingConnection)
      {
        foreach (string sessionId in m_openingConnection.Keys)
        {
          foreach (LogonEventInfo opening in this.m_openingConnection[sessionId])
          {
            if (((EventRecordInfo)opening).EventId == 140)
            {
              TimeSpan diff = DateTime.Now - opening.TimeCreated;
              TimeSpan t = diff.Duration();
              // For example, an id-140 event seen 4 s ago qualifies, and one seen 2 s ago does not
              // yet.
              if (t.TotalSeconds >= 3)
              {
                key = sessionId;
                lastSuccessfulConnection = ((EventRecordInfo)opening).Level;
                break;
              }
            }
          }

          if (lastSuccessfulConnection.IsValid)
          {
            break;
          }
        }

        if (false == string.IsNullOrEmpty(key))
        {
          m_openingConnection.Remove(key);
        }
      }
    }
    catch (Exception e)
    {
      Logger.j(string.Format(StringTable.bj(186), DisplayName, e));
    }

    return lastSuccessfulConnection;
  }

  private void CleanUpOpeningConnections()
  {
    try
    {
      TimeSpan diff = DateTime.Now - this.m_cleanOpeningConnectionTime;

      // Duration() makes a backward clock change also start a sweep.
      if (diff.Duration().TotalMinutes > 2)
      {
        lock (m_openingConnection)
        {
          // remove all entries older than 2 mins
          var connectionToRemove = new List<string>();

          foreach (string sessionId in m_openingConnection.Keys)
          {
            foreach (LogonEventInfo newConnection in this.m_openingConnection[sessionId])
            {
              var timeDiff = DateTime.Now - newConnection.TimeCreated;
              var diff2 = timeDiff.Duration();
              // A whole session goes if any one of its events is 2 minutes old or more.
              if (diff2.TotalMinutes >= 2)
              {
                connectionToRemove.Add(sessionId);
                break;
              }
            }
          }

          if (connectionToRemove.Count > 0)
          {
            foreach (string cleanUp in connectionToRemove)
            {
              m_openingConnection.Remove(cleanUp);
            }
          }

          m_cleanOpeningConnectionTime = DateTime.Now;
        }
      }
    }
    catch (Exception e)
    {
      Logger.j(string.Format(StringTable.bj(242), DisplayName, e));
    }
  }

  private void OnRecordWritten(object sender, EventRecordWrittenEventArgs args)
  {
    var record = new LogonEventInfo(args.EventRecord);

    // Only failed logons are kept.
    if (false == record.IsFailedLogon)
    {
      return;
    }

    // Records that already carry a valid Level are not queued here.
    if (false == ((EventRecordInfo)record).Level.IsValid)
    {
      // Records the filter reports are logged with their record number and skipped.
      if (m_duplicateEventChecker.a(record.Fields))
      {
        Logger.i(StringTable.bj(372) + string.Format(StringTable.bj(51849), record.RecordNumber));

        return;
      }
      else
      {
        lock (m_eventsQueue)
        {
          if (m_eventsQueue.Count >= 10000)
          {
            // When full, the oldest record is dropped to make room.
            m_eventsQueue.Dequeue();
          }

          ++m_eventsReceived;

          if (1 == m_eventsReceived || 0 == m_eventsReceived % 1000)
          {
            Logger.j(DisplayName + StringTable.bj(51954) +
                string.Format(StringTable.bj(52001), m_eventsReceived));
          }

          m_eventsQueue.Enqueue(record);
        }
      }
    }
  }

  // New event appeared
  private void OnNewEvent(object sender, EventRecordWrittenEventArgs args)
  {
    if (null == args || null == args.EventRecord)
    {
      return;
    }

    // Wrap event log entry
    var newEvent = new LogonEventInfo(args.EventRecord);

    var lSessionId = newEvent.ActivityId;

    // Events without an ActivityId cannot be grouped and are ignored.
    if (string.IsNullOrEmpty(lSessionId))
    {
      return;
    }

    // Same lock as the readers in Run, so a list is never changed while it is being scanned.
    lock (m_openingConnection)
    {
      if (false == m_openingConnection.ContainsKey(lSessionId))
      {
        m_openingConnection.Add(lSessionId, new List<LogonEventInfo>());
      }

      m_openingConnection[lSessionId].Add(newEvent);
    }
  }
}
