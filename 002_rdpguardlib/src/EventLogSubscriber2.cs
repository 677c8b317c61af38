/*
 * Pairs event records from two subscriptions and reports matched keys through this.a with this.bo.
 * Records from OnEventRecordWritten go onto a bounded queue; records from
 * OnCorrelationRecordWritten are grouped by item.n in a dictionary. ProcessQueue drains the queue
 * on its own loop, trying the watcher first and then any group with a record within 500 ms. When
 * idle, it reports groups holding a record with l of 140 that is at least 3 s old, and at most
 * every two minutes it drops groups with a record two minutes old. The handlers and the loop share
 * both collections, each guarded by locking on itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Threading;

internal sealed class EventLogSubscriber2 : PollerBase
{
    public EventLogSubscriber2(HostOptions options) : base(options)
    {
        // Both collections are created here, before Initialize attaches the handlers that fill
        // them.
        this.pending = new Queue<EventItem>();
        this.correlationRecords = new Dictionary<string, List<EventItem>>();
        this.lastCleanup = DateTime.Now;
        this.filter = new ChannelFilter(((HostContext)this.ah_).a);
    }

    protected override string SourceName => this.ah_.p_ + ResourceStrings.bj(15876);

    protected override void Initialize()
    {
        base.Initialize();
        // Registers the handler whose items feed the pending queue.
        LogChannelHolder.a.ae += this.OnEventRecordWritten;
        // A ji is given OnCorrelationRecordWritten as its ae before its a is called, which is the
        // source of the correlation groups.
        new ji
        {
            ae = this.OnCorrelationRecordWritten
        }.a();
        var context = this.ah_ as HostContext;
        this.watcher = WatcherFactory.a(context);
        // watcher.a is called only when context.c is true, but the watcher is still consulted for
        // every item in ProcessItem.
        if (context.c)
        {
            this.watcher.a();
        }
    }

    /// <summary>
    /// The lock covers only the dequeue, so the retry sleeps in ProcessItem never block the
    /// handlers that enqueue. Flushing and the two-second pause happen only when the queue is
    /// empty.
    /// </summary>
    protected override void ProcessQueue()
    {
        Log.i(this.SourceName + ResourceStrings.bj(12324));
        for (; ; )
        {
            try
            {
                EventItem item = null;
                Queue<EventItem> queue = this.pending;
                lock (queue)
                {
                    if (this.pending.Count > 0)
                    {
                        item = this.pending.Dequeue();
                    }
                }
                if (item != null)
                {
                    this.ProcessItem(item);
                }
                else
                {
                    this.FlushExpired();
                    Thread.Sleep(2000);
                }
                // Runs after every iteration, but its own two-minute check keeps the purge
                // infrequent.
                this.PurgeStale();
            }
            catch (Exception ex)
            {
                // An exception ends only the current iteration; after a one-second pause the loop
                // goes on.
                ErrorReporter.bz_.a(ex, null);
                Thread.Sleep(1000);
            }
        }
    }

    /// <summary>
    /// A watcher match is reported at once. Otherwise correlation is retried five times with pauses
    /// of 100 to 500 ms, about 1.5 s in all, so a correlation record that arrives slightly late can
    /// still match; after that the item is dropped unreported.
    /// </summary>
    private void ProcessItem(EventItem item)
    {
        EntryKey key;
        if (this.watcher.b(item.o, out key))
        {
            this.a(this.bo, key, ((QueuedEventInfo)item).b, item.c, null);
            return;
        }
        for (int i = 1; i <= 5; i++)
        {
            if (this.TryMatchCorrelation(item, out key))
            {
                this.a(this.bo, key, ((QueuedEventInfo)item).b, item.c, null);
                return;
            }
            Thread.Sleep(i * 100);
        }
    }

    /// <summary>
    /// Scans the groups for any record within 500 ms of the item. The matched group is removed even
    /// when no usable key was found in it, so each group is consumed by at most one item.
    /// </summary>
    private bool TryMatchCorrelation(EventItem item, out EntryKey key)
    {
        key = null;
        try
        {
            string text = null;
            Dictionary<string, List<EventItem>> dictionary = this.correlationRecords;
            lock (dictionary)
            {
                foreach (string text2 in this.correlationRecords.Keys)
                {
                    bool flag = false;
                    EntryKey candidate = EntryKey.dz_;
                    foreach (EventItem record in this.correlationRecords[text2])
                    {
                        // The candidate is checked before the distance, so the matching record's
                        // own key counts. The last record up to the match with ee_ set is the one
                        // used.
                        if (((QueuedEventInfo)record).a.ee_)
                        {
                            candidate = ((QueuedEventInfo)record).a;
                        }
                        TimeSpan timeSpan = item.o - record.o;
                        TimeSpan distance = timeSpan.Duration();
                        // Example: records at 10:00:00.200 and an item at 10:00:00.650 are 450 ms
                        // apart and match; 500 ms or more does not.
                        if (distance.TotalMilliseconds < 500.0)
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        text = text2;
                        key = candidate;
                        break;
                    }
                }
                // Removal happens after the foreach ends, because changing the dictionary while
                // enumerating its keys would throw.
                if (!string.IsNullOrEmpty(text))
                {
                    this.correlationRecords.Remove(text);
                }
            }
        }
        catch (Exception ex)
        {
            Log.j(string.Format(ResourceStrings.bj(12444), this.SourceName, ex));
        }
        // Returns true only for a non-null key with ee_ set, so a match on a group without such a
        // key reports nothing.
        return null != key && key.ee_;
    }

    /// <summary>
    /// Repeats until FindExpired returns a key without ee_, and each call removes one group, so the
    /// loop ends once no expired group is left.
    /// </summary>
    private void FlushExpired()
    {
        for (; ; )
        {
            EntryKey key = this.FindExpired();
            if (!key.ee_)
            {
                break;
            }
            // Expired groups are reported with empty strings where matched items supply their own
            // values.
            this.a(this.bo, key, "", "", null);
        }
    }

    private EntryKey FindExpired()
    {
        EntryKey key = EntryKey.dz_;
        try
        {
            string text = null;
            Dictionary<string, List<EventItem>> dictionary = this.correlationRecords;
            lock (dictionary)
            {
                foreach (string text2 in this.correlationRecords.Keys)
                {
                    foreach (EventItem record in this.correlationRecords[text2])
                    {
                        // Only records whose l is 140 can expire a group; other records only wait
                        // for the purge.
                        if (140 != ((QueuedEventInfo)record).l)
                        {
                            continue;
                        }
                        TimeSpan timeSpan = (DateTime.Now - record.o);
                        TimeSpan timeSpan2 = timeSpan.Duration();
                        // At least 3 s old, for example a record 3.2 s old. Its key is reported
                        // and its whole group removed.
                        if (timeSpan2.TotalSeconds >= 3.0)
                        {
                            text = text2;
                            key = ((QueuedEventInfo)record).a;
                            break;
                        }
                    }
                    if (key.ee_)
                    {
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(text))
                {
                    this.correlationRecords.Remove(text);
                }
            }
        }
        catch (Exception ex)
        {
            Log.j(string.Format(ResourceStrings.bj(12688), this.SourceName, ex));
        }
        return key;
    }

    /// <summary>
    /// Drops every group that holds a record at least two minutes old, so groups that never match
    /// or expire do not build up.
    /// </summary>
    private void PurgeStale()
    {
        try
        {
            TimeSpan elapsed = DateTime.Now - this.lastCleanup;
            TimeSpan timeSpan = elapsed.Duration();
            // lastCleanup is reset only after a purge, so the scan runs no more than roughly once
            // per two minutes.
            if (timeSpan.TotalMinutes > 2.0)
            {
                Dictionary<string, List<EventItem>> dictionary = this.correlationRecords;
                lock (dictionary)
                {
                    var list = new List<string>();
                    foreach (string text in this.correlationRecords.Keys)
                    {
                        foreach (EventItem record in this.correlationRecords[text])
                        {
                            TimeSpan timeSpan2 = DateTime.Now - record.o;
                            TimeSpan timeSpan3 = timeSpan2.Duration();
                            if (timeSpan3.TotalMinutes >= 2.0)
                            {
                                list.Add(text);
                            }
                        }
                    }
                    if (list.Count > 0)
                    {
                        foreach (string key in list)
                        {
                            this.correlationRecords.Remove(key);
                        }
                    }
                    this.lastCleanup = DateTime.Now;
                }
            }
        }
        catch (Exception ex)
        {
            Log.j(string.Format(ResourceStrings.bj(13872), this.SourceName, ex));
        }
    }

    /// <summary>
    /// Called apart from the ProcessQueue loop, so it only converts, filters and enqueues; matching
    /// is left to the loop.
    /// </summary>
    private void OnEventRecordWritten(object sender, EventRecordWrittenEventArgs args)
    {
        EventItem item = new EventItem(args.EventRecord);
        if (item.e && !((QueuedEventInfo)item).a.ee_)
        {
            // Items for which filter.a returns true are logged and never queued.
            if (this.filter.a(item.p))
            {
                Log.i(ResourceStrings.bj(14265) + string.Format(ResourceStrings.bj(13416), item.m));
            }
            else
            {
                Queue<EventItem> queue = this.pending;
                lock (queue)
                {
                    // At 10000 queued items the oldest is discarded to make room. The count is
                    // logged on the first drop and on every thousandth, for example 1, 1000, 2000.
                    if (this.pending.Count >= 10000)
                    {
                        this.pending.Dequeue();
                        this.droppedCount++;
                        if (1 == this.droppedCount || this.droppedCount % 1000 == 0)
                        {
                            Log.j(this.SourceName + ResourceStrings.bj(13380) + string.Format(ResourceStrings.bj(13470), this.droppedCount));
                        }
                    }
                    this.pending.Enqueue(item);
                }
            }
        }
    }

    /// <summary>
    /// Records with an empty item.n cannot be grouped and are ignored.
    /// </summary>
    private void OnCorrelationRecordWritten(object sender, EventRecordWrittenEventArgs args)
    {
        if (args == null || args.EventRecord == null)
        {
            return;
        }
        EventItem item = new EventItem(args.EventRecord);
        string n = item.n;
        if (string.IsNullOrEmpty(n))
        {
            return;
        }
        Dictionary<string, List<EventItem>> dictionary = this.correlationRecords;
        lock (dictionary)
        {
            // Groups are created on first use, so a group key appears only once it has a record.
            if (!this.correlationRecords.ContainsKey(n))
            {
                this.correlationRecords.Add(n, new List<EventItem>());
            }
            this.correlationRecords[n].Add(item);
        }
    }

    private ChannelFilter filter;

    /// <summary>
    /// Filled by OnEventRecordWritten and drained by ProcessQueue; every access locks the queue
    /// itself.
    /// </summary>
    private Queue<EventItem> pending;

    /// <summary>
    /// Counts dropped items for the life of the object; never reset.
    /// </summary>
    private int droppedCount;

    /// <summary>
    /// Each key maps to the records sharing that item.n. Entries are removed on a match, on expiry
    /// and by the purge; every access locks the dictionary.
    /// </summary>
    private Dictionary<string, List<EventItem>> correlationRecords;

    /// <summary>
    /// Time of the last purge, initialized in the constructor.
    /// </summary>
    private DateTime lastCleanup;

    private jf watcher;
}
