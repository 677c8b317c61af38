/*
 * Buffers recent logon events from the security event monitor so site log entries can be matched
 * to them by time. OnRecordWritten keeps only events whose account is suffixed and runs on the
 * event callback. TryTakeRecord runs on the polling thread and removes what it matches. Both hold
 * _sync while they use the list. Events more than five minutes from now are pruned, at most once a
 * minute. The list is capped by dropping the earliest-added event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

internal sealed class EventRecordBuffer : ActiveMonitorBase
{
    private const int MAX_QUEUE_SIZE = 10000;

    private readonly object _sync;
    private readonly List<LogonEventInfo> _list;
    /// <summary>
    /// This holds the time of the last prune and limits pruning to once per minute.
    /// </summary>
    private DateTime LastDeleteTime;
    /// <summary>
    /// This counts events dropped by the cap and is used only to space out the warnings.
    /// </summary>
    private int _cnt;

    /// <inheritdoc />
    protected override string DisplayName => StringTable.Get(26790);

    internal EventRecordBuffer(FlagSettings settings) : base(settings)
    {
        _sync = new object();
        _list = new List<LogonEventInfo>();
        LastDeleteTime = DateTime.Now;
    }

    /// <summary>
    /// Initialize event watchers
    /// </summary>
    protected override void Activate()
    {
        SecurityEventMonitor.Instance.RecordWritten += OnRecordWritten;
    }

    private void OnRecordWritten(object sender, EventRecordWrittenEventArgs e)
    {
        try
        {
            var rdpEvent = new LogonEventInfo(e.EventRecord);
            if (rdpEvent.HasSuffixedAccount)
            {
                lock (_sync)
                {
                    // Pruning before the cap check lets aged-out events free room before a live
                    // one is dropped.
                    DeleteOldRDPEventsFromQueue();

                    // When the list is at 10000, one event is removed and one is added, so the
                    // count stays at the cap.
                    LimitDictionarySize();

                    _list.Add(rdpEvent);
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so one unreadable record does not stop later
            // events from being buffered.
            Logger.Warning(string.Format(StringTable.Get(26842), DisplayName, ex));
            Diagnostics2.Current.Report(ex, null);
        }
    }

    public bool TryTakeRecord(RecordReader value, out LogonEventInfo result)
    {
        result = null;
        try
        {
            lock (_sync)
            {
                DeleteOldRDPEventsFromQueue();

                if (_list.Count < 1)
                {
                    return false;
                }

                // Matching tries three looser tiers in turn. An event at 10:02:08.500 for a stamp
                // of 10:02:07.200 fails the exact match but is within 1300 ms, so it passes the
                // second tier.
                result = _list.FirstOrDefault(r => r.TimeCreated == value.Stamp);
                if (result != null)
                {
                    _list.Remove(result);
                    return true;
                }

                result = _list.FirstOrDefault(r => Math.Abs((r.TimeCreated - value.Stamp).TotalMilliseconds) <= 1500);
                if (result != null)
                {
                    _list.Remove(result);
                    return true;
                }

                // Only minute and second are compared here, so an event differing by a whole
                // number of hours, as between UTC and local time, still matches.
                result = _list.FirstOrDefault(r => r.TimeCreated.Minute == value.Stamp.Minute 
                                        && r.TimeCreated.Second == value.Stamp.Second);
                if (result != null)
                {
                    _list.Remove(result);
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warning(string.Format(StringTable.Get(27025), DisplayName, ex));
            Diagnostics2.Current.Report(ex, null);
        }

        return false;
    }

    private void DeleteOldRDPEventsFromQueue()
    {
        DateTime now = DateTime.Now;
        TimeSpan span = now - LastDeleteTime;
        if (span.TotalMinutes < 1) return;
        // Duration makes the age absolute, so events dated in the future are also pruned once they
        // are five minutes away.
        _list.RemoveAll(r => (now - r.TimeCreated).Duration().TotalMinutes > 5);
        LastDeleteTime = now;
    }

    private void LimitDictionarySize()
    {
        if (_list.Count < MAX_QUEUE_SIZE)
        {
            return;
        }

        // Index 0 is the earliest-added event, because new events are only appended.
        _list.RemoveAt(0);

        _cnt++;
        // The warning is logged on the first drop and then on every 1000th.
        if (1 == _cnt || _cnt % 1000 == 0)
        {
            Logger.Warning(string.Concat(DisplayName, StringTable.Get(19790), string.Format(StringTable.Get(19863), _cnt)));
        }
    }
}
