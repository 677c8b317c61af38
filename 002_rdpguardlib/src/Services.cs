/*
 * Forwards Windows event log records to delivery targets. EventLogForwarder gets records from two
 * event-written callbacks: one puts qualifying records in a bounded queue, and the other groups
 * records by a string key in _rdpSessions. One endless loop in ProcessQueue drains the queue and
 * resolves each record's target either through bv or by matching it to a grouped record within 500
 * ms. When the queue is idle, the loop sends empty-text deliveries for groups holding an old
 * record with l equal to 140, and it prunes stale groups. Callback threads and the loop share both
 * collections, so every access locks on the collection itself. The other three forwarders hook a
 * provider's events in Subscribe and relay each one through d with a matching handler field.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics.Eventing.Reader;

sealed partial class EventLogForwarder : WorkerBase
{
    /// <summary>
    /// Cap on queued records: at this count the oldest record is dropped before the new one is
    /// added, so the queue never holds more than 10000.
    /// </summary>
    private const int _MAX_QUEUE_ITEMS = 10000;

    /// <summary>
    /// Filled by the security callback and drained one record at a time by ProcessQueue; both sides
    /// lock on this queue.
    /// </summary>
    private Queue<EventRecordEntry> _eventQueue;
    /// <summary>
    /// Total of records dropped on overflow, never reset; it only throttles the overflow log
    /// message.
    /// </summary>
    private int _event_count;
    /// <summary>
    /// Records from the session callback, grouped by entry.n. A group is removed whole when it is
    /// matched, found closed or expired, never record by record.
    /// </summary>
    private Dictionary<string, List<EventRecordEntry>> _rdpSessions;
    /// <summary>
    /// Time of the last prune; ProcessQueueExpiredCount scans the groups only after more than 2
    /// minutes have passed since this time.
    /// </summary>
    private DateTime _snapshot;
    /// <summary>
    /// Built from configuration; queued records whose p it accepts are logged and skipped instead
    /// of queued.
    /// </summary>
    private ProviderFilter _whitelist;

    protected override string Name { get { return string.Concat(ad_.q_, StringTable.bi(9901)); } }

    /// <summary>
    /// Both collections are created here, before Subscribe attaches the callbacks that write to
    /// them.
    /// </summary>
    public EventLogForwarder(HostContext owner)
        : base(owner)
    {
        this._eventQueue = new Queue<EventRecordEntry>();
        this._rdpSessions = new Dictionary<string, List<EventRecordEntry>>();
        this._snapshot = DateTime.Now;
        this._whitelist = new ProviderFilter(((ServiceConfiguration)ad_).a);
    }

    /// <summary>
    /// Calls base.Subscribe first, then attaches the security callback to the shared source and the
    /// session callback to a new subscription whose a is called at once. bv is then built from
    /// configuration, and its a is called only when flag c is set.
    /// </summary>
    protected override void Subscribe()
    {
        base.Subscribe();

        EventLogSource.a.alb += new EventHandler<EventRecordWrittenEventArgs>(SecurityEventWatcher_SecurityEventWritten);
        new EventLogSubscription() { alb = new EventHandler<EventRecordWrittenEventArgs>(SessionEventWatcher_EventWritten) }.a();

        this.bv = RouterFactory.a(ad_ as ServiceConfiguration);

        if ((ad_ as ServiceConfiguration).c)
        {
            this.bv.a();
        }
    }

    /// <summary>
    /// Never returns. Each pass handles at most one queued record; on an empty queue it flushes
    /// closed sessions and sleeps 2 s. The prune check runs on every pass. Any exception is
    /// reported, followed by a 1 s pause, and the loop goes on.
    /// </summary>
    protected override void ProcessQueue()
    {
        Logger.i(string.Concat(((WorkerBase2)this).d, StringTable.bi(9884)));
        while (true)
        {
            try
            {
                EventRecordEntry entry = null;
                // The lock covers only the dequeue, so callbacks can keep enqueueing while a
                // record is delivered outside it.
                lock (this._eventQueue)
                {
                    if (this._eventQueue.Count > 0)
                    {
                        entry = this._eventQueue.Dequeue();
                    }
                }

                if (entry != null)
                {
                    ProcessAfterDequeue(entry);
                }
                else
                {
                    ProcessSessions();
                    Thread.Sleep(2000);
                }

                ProcessQueueExpiredCount();
            }
            catch (Exception ex)
            {
                ErrorHandler.bs_.a(ex);
                Thread.Sleep(1000);
            }
        }
    }

    /// <summary>
    /// Asks bv first. Failing that, it tries MatchSession up to five times, sleeping 100, 200, 300,
    /// 400 and 500 ms after each miss (1.5 s in all), so a group that arrives late can still match.
    /// A record that never matches is dropped without delivery.
    /// </summary>
    private void ProcessAfterDequeue(EventRecordEntry entry)
    {
        DeliveryTarget target;
        if (this.bv.b(entry.o, out target))
        {
            this.a(this.bg, target, ((EventPropertyReader)entry).b, ((EventPropertyReader)entry).c, null);
        }
        else
        {
            for (int i = 1; i <= 5; i++)
            {
                if (MatchSession(entry, out target))
                {
                    this.a(this.bg, target, ((EventPropertyReader)entry).b, ((EventPropertyReader)entry).c, null);
                    break;
                }
                Thread.Sleep(i * 100);
            }
        }
    }

    /// <summary>
    /// Scans the groups in dictionary order. Within a group, candidate takes the a of each record
    /// whose a.do_ is true, and the scan stops at the first record within 500 ms of the failed one.
    /// The matched group is removed, so each group serves at most one failed record. Example:
    /// failed o 10:00:00.300 and a group record at 10:00:00.000 gives 300 ms, which is under 500,
    /// so it matches.
    /// </summary>
    private bool MatchSession(EventRecordEntry failedEntry, out DeliveryTarget target)
    {
        target = null;
        try
        {
            string keyName = null;
            lock (this._rdpSessions)
            {
                foreach (string key in _rdpSessions.Keys)
                {
                    DeliveryTarget candidate = DeliveryTarget.dj_;
                    bool matched = false;
                    foreach (var session in _rdpSessions[key])
                    {
                        if (((EventPropertyReader)session).a.do_)
                        {
                            candidate = ((EventPropertyReader)session).a;
                        }

                        // Duration() makes the window two-sided, so a group record up to 500 ms
                        // after the failed record also matches.
                        TimeSpan ts = failedEntry.o - session.o;
                        if (ts.Duration().TotalMilliseconds < 500)
                        {
                            matched = true;
                            break;
                        }
                    }

                    if (matched)
                    {
                        keyName = key;
                        target = candidate;
                        break;
                    }
                }
                // Removal waits until the foreach is done, because changing a Dictionary while
                // enumerating its Keys throws.
                if (!string.IsNullOrEmpty(keyName))
                {
                    this._rdpSessions.Remove(keyName);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bi(9867), ((WorkerBase2)this).d, ex));
        }

        return null != target && target.do_;
    }

    /// <summary>
    /// Repeats until FindFirstClosedRDPSession returns a target whose do_ is false. Each closed
    /// group found is delivered once with empty strings and was already removed during the search.
    /// </summary>
    private void ProcessSessions()
    {
        while (true)
        {
            DeliveryTarget target = FindFirstClosedRDPSession();
            if (!target.do_) break;

            this.a(this.bg, target, "", "", null);
        }
    }

    /// <summary>
    /// Looks for a record with l equal to 140 whose o is at least 3 s old, returns that record's a
    /// and removes its group. When none qualifies, it returns dj_ unchanged.
    /// </summary>
    private DeliveryTarget FindFirstClosedRDPSession()
    {
        DeliveryTarget target = DeliveryTarget.dj_;
        try
        {
            string keyName = null;
            lock (this._rdpSessions)
            {
                foreach (string key in _rdpSessions.Keys)
                {
                    foreach (var session in _rdpSessions[key])
                    {
                        if (140 == session.l)
                        {
                            TimeSpan ts = DateTime.Now - session.o;
                            if (ts.Duration().TotalSeconds >= 3)
                            {
                                keyName = key;
                                target = ((EventPropertyReader)session).a;
                                break;
                            }
                        }
                    }

                    if (target.do_)
                    {
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(keyName))
                {
                    this._rdpSessions.Remove(keyName);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bi(9777), ((WorkerBase2)this).d, ex));
        }
        return target;
    }

    /// <summary>
    /// Runs its scan at most once per 2 minutes and removes every group that holds any record 2 or
    /// more minutes old. A group with several old records is listed more than once, which does no
    /// harm because Dictionary.Remove on a missing key returns false.
    /// </summary>
    private void ProcessQueueExpiredCount()
    {
        try
        {
            TimeSpan ts = DateTime.Now - this._snapshot;
            if (ts.Duration().TotalMinutes <= 2)
            {
                return;
            }

            // The local copy makes Monitor.Exit release the same object that Monitor.Enter locked.
            var _rdpSessions = this._rdpSessions;
            bool lockTakenSessions = false;
            try
            {
                Monitor.Enter(_rdpSessions, ref lockTakenSessions);

                List<string> keys = new List<string>();
                foreach (var key in this._rdpSessions.Keys)
                {
                    foreach (var session in this._rdpSessions[key])
                    {
                        ts = DateTime.Now - session.o;
                        if (ts.Duration().TotalMinutes >= 2)
                        {
                            keys.Add(key);
                        }
                    }
                }

                if (keys.Count > 0)
                {
                    foreach (var key in keys)
                    {
                        this._rdpSessions.Remove(key);
                    }
                }

                // Updated only after a full scan, so an exception during the scan leaves the old
                // time and the next pass scans again.
                this._snapshot = DateTime.Now;
            }
            finally
            {
                if (lockTakenSessions)
                {
                    Monitor.Exit(_rdpSessions);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bi(9738), ((WorkerBase2)this).d, ex));
        }
    }

    /// <summary>
    /// Runs on the event source's thread. A record is queued only when entry.c is true, a.do_ is
    /// false and the whitelist does not accept p.
    /// </summary>
    private void SecurityEventWatcher_SecurityEventWritten(object sender, EventRecordWrittenEventArgs e)
    {
        EventRecordEntry entry = new EventRecordEntry(e.EventRecord);

        if (entry.c)
        {
            if (!((EventPropertyReader)entry).a.do_)
            {
                if (this._whitelist.a(entry.p))
                {
                    Logger.i(string.Concat(StringTable.bi(8384), string.Format(StringTable.bi(8301), entry.m)));
                    return;
                }

                var _eventQueue = this._eventQueue;
                bool lockTakenEvent = false;
                try
                {
                    Monitor.Enter(_eventQueue, ref lockTakenEvent);

                    // Example: with 10000 queued, one record is dequeued (9999) and the new one
                    // enqueued, giving 10000 again.
                    if (this._eventQueue.Count >= _MAX_QUEUE_ITEMS)
                    {
                        this._eventQueue.Dequeue();

                        // The log is written on the 1st drop and then on every 1000th (1000, 2000
                        // and so on) instead of on each drop.
                        if (++_event_count == 1)
                        {
                            Logger.j(string.Concat(((WorkerBase2)this).d, StringTable.bi(57227), string.Format(StringTable.bi(57179), _event_count)));
                        }
                        else if (_event_count % 1000 == 0)
                        {
                            Logger.j(string.Concat(((WorkerBase2)this).d, StringTable.bi(57227), string.Format(StringTable.bi(57179), _event_count)));
                        }
                    }

                    this._eventQueue.Enqueue(entry);
                }
                finally
                {
                    if (lockTakenEvent)
                    {
                        Monitor.Exit(_eventQueue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ignores null records and records with an empty n. Otherwise it appends the record to its
    /// group, creating the group on first sight. Nothing here caps growth; only the prune and the
    /// removals bound it.
    /// </summary>
    private void SessionEventWatcher_EventWritten(object sender, EventRecordWrittenEventArgs e)
    {
        if (e == null || e.EventRecord == null)
        {
            return;
        }

        EventRecordEntry entry = new EventRecordEntry(e.EventRecord);

        string key = entry.n;
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        var _rdpSessions = this._rdpSessions;
        bool lockTakenSessions = false;
        try
        {
            Monitor.Enter(_rdpSessions, ref lockTakenSessions);

            if (!this._rdpSessions.ContainsKey(key))
            {
                this._rdpSessions.Add(key, new List<EventRecordEntry>());
            }

            this._rdpSessions[key].Add(entry);
        }
        finally
        {
            if (lockTakenSessions)
            {
                Monitor.Exit(_rdpSessions);
            }
        }
    }
}

/// <summary>
/// Relays eight parser events, each through d with the handler field that matches it.
/// </summary>
sealed class ProviderEventForwarder : ForwarderBase
{
    internal ProviderEventForwarder(ForwarderContext owner)
        : base(owner)
    {
    }

    /// <summary>
    /// Every read calls WorkerBase.a again; Subscribe reads it nine times.
    /// </summary>
    private SourceParser _parser
    {
        get
        {
            return (SourceParser)WorkerBase.a(typeof(SourceParser), base.ad_);
        }
    }

    protected override string Name { get { return StringTable.bi(12309); } }

    /// <summary>
    /// The parser's a is called only after all eight handlers are attached.
    /// </summary>
    protected override void Subscribe()
    {
        this._parser.aoq += new EventHandler<ComponentEventArgs>(OnParserEvent1);
        this._parser.u += new EventHandler<ComponentEventArgs>(OnParserEvent2);
        this._parser.aot += new EventHandler<ComponentEventArgs>(OnParserEvent3);
        this._parser.aou += new EventHandler<ComponentEventArgs>(OnParserEvent4);
        this._parser.ba += new EventHandler<ComponentEventArgs>(OnParserEvent5);
        this._parser.aov += new EventHandler<ComponentEventArgs>(OnParserEvent6);
        this._parser.bb += new EventHandler<ComponentEventArgs>(OnParserEvent7);
        this._parser.bc += new EventHandler<ComponentEventArgs>(OnParserEvent8);
        this._parser.a();
    }

    private void OnParserEvent1(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.bg, e);
    }

    private void OnParserEvent2(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.u, e);
    }

    private void OnParserEvent3(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(base.h, e);
    }

    private void OnParserEvent4(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(base.e, e);
    }

    private void OnParserEvent5(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.ba, e);
    }

    private void OnParserEvent6(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(base.d, e);
    }

    private void OnParserEvent7(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.bb, e);
    }

    private void OnParserEvent8(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.bc, e);
    }
}

/// <summary>
/// Relays four channel events through d; akr and v both go to bg.
/// </summary>
sealed class ChannelEventForwarder : ForwarderBase
{
    internal ChannelEventForwarder(ForwarderContext owner)
        : base(owner)
    {
    }

    private ChannelProvider _channel
    {
        get
        {
            return (ChannelProvider)WorkerBase.a(typeof(ChannelProvider), base.ad_);
        }
    }

    protected override string Name { get { return StringTable.bi(13166); } }

    /// <summary>
    /// The channel's a is called only after all four handlers are attached.
    /// </summary>
    protected override void Subscribe()
    {
        this._channel.akr += new EventHandler<ComponentEventArgs>(OnChannelEvent1);
        this._channel.v += new EventHandler<ComponentEventArgs>(OnChannelEvent2);
        this._channel.u += new EventHandler<ComponentEventArgs>(OnChannelEvent3);
        this._channel.h += new EventHandler<ComponentEventArgs>(OnChannelEvent4);
        this._channel.a();
    }

    private void OnChannelEvent1(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.bg, e);
    }

    private void OnChannelEvent2(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.bg, e);
    }

    private void OnChannelEvent3(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.u, e);
    }

    private void OnChannelEvent4(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.h, e);
    }
}

/// <summary>
/// Relays four session events through d, each with its matching handler field.
/// </summary>
sealed class SessionEventForwarder : ForwarderBase
{
    internal SessionEventForwarder(ForwarderContext owner)
        : base(owner)
    {
    }

    private SessionProvider _session
    {
        get
        {
            return (SessionProvider)WorkerBase.a(typeof(SessionProvider), base.ad_);
        }
    }

    protected override string Name { get { return StringTable.bi(13211); } }

    /// <summary>
    /// The session provider's a is called only after all four handlers are attached.
    /// </summary>
    protected override void Subscribe()
    {
        this._session.acs += new EventHandler<ComponentEventArgs>(OnSessionEvent1);
        this._session.act += new EventHandler<ComponentEventArgs>(OnSessionEvent2);
        this._session.e += new EventHandler<ComponentEventArgs>(OnSessionEvent3);
        this._session.h += new EventHandler<ComponentEventArgs>(OnSessionEvent4);
        this._session.a();
    }

    private void OnSessionEvent1(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.bg, e);
    }

    private void OnSessionEvent2(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(base.d, e);
    }

    private void OnSessionEvent3(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.e, e);
    }

    private void OnSessionEvent4(object sender, ComponentEventArgs e)
    {
        ((ComponentBase)this).d(this.h, e);
    }
}
