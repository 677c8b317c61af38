/*
 * Pairs event log records with related records from a second watcher and forwards the resolved
 * targets as Detected. Records from the shared LogWatcher are filtered into a bounded queue, while
 * ProcessLogWatcher records are grouped by GroupKey in pending, and each collection is locked on
 * itself. For each dequeued record the ProcessQueue loop asks the resolver for a target by time,
 * or else looks for a related record within 500 ms. When idle, it forwards groups left unmatched
 * for three seconds and discards groups two minutes old. Initialize has to run before
 * ProcessQueue, because it creates the resolver and starts the watchers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Threading;

/// <summary>Pairs event log records with related records and forwards the results.</summary>
internal sealed class EventLogForwarder : MonitorBase
{
    #region [attribute.private]

    /// <summary>Records waiting to be processed.</summary>
    private readonly Queue<EventEntry> queue;

    /// <summary>Related records grouped by key.</summary>
    private readonly Dictionary<string, List<EventEntry>> pending;

    /// <summary>Time of the last removal of stale records.</summary>
    private DateTime lastCleanup;

    /// <summary>Values whose records are skipped.</summary>
    private readonly ExclusionList exclusions;

    /// <summary>Resolves targets by time.</summary>
    private TargetResolver resolver;

    /// <summary>Number of records dropped because the queue was full.</summary>
    private int droppedCount;

    #endregion

    #region [attribute.protected]

    /// <inheritdoc/>
    protected override string SourceLabel { get { return string.Concat(Descriptor.Name, StringResolver.Get(28505)); } }

    #endregion

    #region [constructor.public]

    /// <summary>
    /// Initializes a new instance of the <see cref="EventLogForwarder"/> class.
    /// </summary>
    /// <param name="descriptor">The descriptor.</param>
    public EventLogForwarder(EngineDescriptor descriptor) : base(descriptor)
    {
        queue = new Queue<EventEntry>();
        pending = new Dictionary<string, List<EventEntry>>();
        // Starting the clock at construction means the first stale sweep runs no sooner than two
        // minutes later.
        lastCleanup = DateTime.Now;
        exclusions = new ExclusionList(((EventLogDescriptor)Descriptor).Exclusions);
    }

    #endregion

    #region [method.protected]

    /// <inheritdoc/>
    protected override void Initialize()
    {
        base.Initialize();

        LogWatcher.Instance.RecordWritten += new EventHandler<EventRecordWrittenEventArgs>(EventRecordWritten);
        new ProcessLogWatcher { RecordWritten = new EventHandler<EventRecordWrittenEventArgs>(RelatedRecordWritten) }.Start();
        // The resolver is created in every case but started only when the descriptor enables it.
        resolver = TargetResolver.Create(Descriptor as EventLogDescriptor);
        if ((Descriptor as EventLogDescriptor).IsResolverEnabled)
        {
            resolver.Start();
        }
    }

    /// <inheritdoc/>
    protected override void ProcessQueue()
    {
        Logger.Info(string.Concat(SourceLabel, StringResolver.Get(27816)));
        while (true)
        {
            try
            {
                EventEntry entry = null;
                // Only the dequeue is locked. Process runs outside the lock, so the watcher
                // callback can keep queuing while Process waits between attempts.
                lock (queue) { if (queue.Count > 0) { entry = queue.Dequeue(); } }
                if (null != entry) { Process(entry); }
                else
                {
                    // Expired related groups are forwarded only when the queue is empty, followed
                    // by a two-second pause. RemoveStale below runs on every pass but does work at
                    // most once every two minutes.
                    ForwardExpired();
                    Thread.Sleep(2000);
                }
                RemoveStale();
            }
            catch (Exception ex)
            {
                // A failure is reported and followed by a one-second pause, and the loop then
                // carries on with the next record.
                ErrorReporter.Instance.Report(ex, null);
                Thread.Sleep(1000);
            }
        }
    }

    #endregion

    #region [method.private]

    /// <summary>Finds the target of a record and forwards it.</summary>
    /// <param name="entry">The record.</param>
    private void Process(EventEntry entry)
    {
        ForwardTarget target;
        if (resolver.TryResolve(entry.TimeCreated, out target))
        {
            Forward(Detected, target, ((EventProperties)entry).Address, entry.Account, null);
            return;
        }

        // Up to five tries, sleeping attempt × 100 ms after each miss (100, 200, 300, 400 and 500
        // ms), so a record waits at most 1.5 s for its related record. After the fifth miss it is
        // dropped without being forwarded.
        int attempt = 1;
        while (attempt <= 5)
        {
            if (TryMatchPending(entry, out target))
            {
                Forward(Detected, target, ((EventProperties)entry).Address, entry.Account, null);
                return;
            }

            Thread.Sleep(attempt * 100);
            ++attempt;
        }
    }

    /// <summary>
    /// Tries to find a related record written within half a second of the given one.
    /// </summary>
    /// <param name="entry">The record.</param>
    /// <param name="target">The target found.</param>
    /// <returns>TRUE if a valid target was found.</returns>
    private bool TryMatchPending(EventEntry entry, out ForwardTarget target)
    {
        target = null;
        try
        {
            string matchedKey = null;
            lock (pending)
            {
                foreach (string key in pending.Keys)
                {
                    // candidate is the last valid Target seen in the group up to and including the
                    // matching record. For a group [A with target T at 10:00:00.000, B at
                    // 10:00:00.300] and an entry at 10:00:00.200, A is checked first, is 200 ms
                    // away and matches, giving T.
                    ForwardTarget candidate = ForwardTarget.Empty;
                    bool matched = false;
                    foreach (EventEntry record in pending[key])
                    {
                        if (((EventProperties)record).Target.IsValid)
                        {
                            candidate = ((EventProperties)record).Target;
                        }

                        TimeSpan timespan = (entry.TimeCreated - record.TimeCreated).Duration();
                        if (timespan.TotalMilliseconds < 500d)
                        {
                            matched = true;
                            break;
                        }
                    }

                    if (matched)
                    {
                        matchedKey = key;
                        // A matched group whose records carry no valid Target still ends the
                        // search and is removed, and the method then returns false.
                        target = candidate;
                        break;
                    }
                }

                // Removing the matched group keeps TakeExpiredTarget from forwarding the same
                // target again later.
                if (!string.IsNullOrEmpty(matchedKey)) { pending.Remove(matchedKey); }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(string.Format(StringResolver.Get(27870), SourceLabel, ex));
        }

        return (null != target) && target.IsValid;
    }

    /// <summary>Forwards the targets of expired related records.</summary>
    private void ForwardExpired()
    {
        while (true)
        {
            // Each call removes at most one group, so this loop drains them one by one until an
            // empty target comes back. These forwards carry no address or account.
            ForwardTarget target = TakeExpiredTarget();
            if (!target.IsValid) { break; }
            Forward(Detected, target, "", "", null);
        }
    }

    /// <summary>
    /// Takes the target of a related record older than three seconds.
    /// </summary>
    /// <returns>The target, or an empty one.</returns>
    private ForwardTarget TakeExpiredTarget()
    {
        ForwardTarget result = ForwardTarget.Empty;

        try
        {
            string expiredKey = null;
            lock (pending)
            {
                foreach (string key in pending.Keys)
                {
                    foreach (EventEntry record in pending[key])
                    {
                        // Only records with event ID 140 count, and their age is measured from
                        // now. Such a group is therefore forwarded on the first idle pass at least
                        // three seconds after that record was written, unless a queued entry
                        // matched it first.
                        if (140 == ((EventProperties)record).EventId)
                        {
                            TimeSpan age = (DateTime.Now - record.TimeCreated).Duration();
                            if (age.TotalSeconds >= 3d)
                            {
                                expiredKey = key;
                                result = ((EventProperties)record).Target;
                                break;
                            }
                        }
                    }

                    if (result.IsValid) { break; }
                }

                if (!string.IsNullOrEmpty(expiredKey)) { pending.Remove(expiredKey); }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(string.Format(StringResolver.Get(28147), SourceLabel, ex));
        }

        return result;
    }

    /// <summary>Removes related records older than two minutes, at most every two minutes.</summary>
    private void RemoveStale()
    {
        try
        {
            TimeSpan sinceCleanup = (DateTime.Now - lastCleanup).Duration();
            if (sinceCleanup.TotalMinutes > 2d)
            {
                lock (pending)
                {
                    List<string> staleKeys = new List<string>();
                    foreach (string key in pending.Keys)
                    {
                        foreach (EventEntry record in pending[key])
                        {
                            TimeSpan age = (DateTime.Now - record.TimeCreated).Duration();
                            // A single record two minutes old marks its whole group. A key added
                            // more than once does no harm, because Remove on a missing key just
                            // returns false.
                            if (age.TotalMinutes >= 2d)
                            {
                                staleKeys.Add(key);
                            }
                        }
                    }

                    if (staleKeys.Count > 0)
                    {
                        foreach (string key in staleKeys)
                        {
                            pending.Remove(key);
                        }
                    }

                    // The timestamp moves only when a sweep actually runs, which is what spaces
                    // sweeps two minutes apart.
                    lastCleanup = DateTime.Now;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(string.Format(StringResolver.Get(27962), SourceLabel, ex));
        }
    }

    #endregion

    #region [event]

    /// <summary>Queues a written event log record.</summary>
    /// <param name="sender"><see cref="object"/> that raised the event.</param>
    /// <param name="arguments">The <see cref="EventRecordWrittenEventArgs"/> instance containing the event data.</param>
    private void EventRecordWritten(object sender, EventRecordWrittenEventArgs arguments)
    {
        EventEntry instance = new EventEntry(arguments.EventRecord);
        // Records that are not relevant, or that already carry a valid Target, are not queued.
        if (!instance.IsRelevant) { return; }
        if (((EventProperties)instance).Target.IsValid) { return; }

        // Excluded records are logged with their summary and dropped before reaching the queue.
        if (exclusions.Contains(instance.FilterValue))
        {
            Logger.Info(string.Concat(StringResolver.Get(27352), string.Format(StringResolver.Get(27152), instance.Summary)));
            return;
        }

        lock (queue)
        {
            // The queue holds at most 10,000 records, and when it is full the oldest is dropped to
            // make room. The warning is written on the first drop and on every thousandth after
            // it, for example at counts 1, 1000 and 2000.
            if (queue.Count >= 10000)
            {
                queue.Dequeue();
                ++droppedCount;
                if (1 == droppedCount || droppedCount % 1000 == 0)
                {
                    Logger.Warn(string.Concat(SourceLabel, StringResolver.Get(27260), string.Format(StringResolver.Get(27554), droppedCount)));
                }
            }

            queue.Enqueue(instance);
        }
    }

    /// <summary>Stores a written related record under its key.</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="arguments">The arguments.</param>
    private void RelatedRecordWritten(object sender, EventRecordWrittenEventArgs arguments)
    {
        if (null == arguments || null == arguments.EventRecord) { return; }
        EventEntry entry = new EventEntry(arguments.EventRecord);
        string key = entry.GroupKey;
        if (string.IsNullOrEmpty(key)) { return; }
        lock (pending)
        {
            // A group list is created with the first record for its key, and later records with
            // the same key are appended in arrival order.
            if (!pending.ContainsKey(key)) { pending.Add(key, new List<EventEntry>()); }
            pending[key].Add(entry);
        }
    }

    #endregion
}
