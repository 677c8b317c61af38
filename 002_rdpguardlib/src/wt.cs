using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Threading;

/// <summary>
/// Buffers event log records so each item request can be paired with the record written at about
/// the same time. All access to pendingRecords goes through syncRoot, since the event callback and
/// the processing thread run concurrently.
/// </summary>
internal sealed class EventRecordBuffer : ComponentBase
{
    private readonly object syncRoot;
    private readonly List<EventRecordEntry> pendingRecords;
    private DateTime lastPurgeTime;
    private int droppedCount;

    protected override string ServiceName => StringTable.bi(32365);

    private void OnEventRecordWritten(object sender, EventRecordWrittenEventArgs e)
    {
        try
        {
            EventRecordEntry event2 = new EventRecordEntry(e.EventRecord);
            // Entries flagged by b are dropped before taking the lock, so they never reach the
            // buffer.
            if (event2.b)
            {
                return;
            }

            lock (syncRoot)
            {
                // Purge before trimming, so stale records leave first and the cap only evicts
                // records still within the five-minute window.
                PurgeStale();
                TrimOverflow();
                pendingRecords.Add(event2);
            }
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bi(31173), ServiceName, ex));
            ErrorHandler.bs_.a(ex);
        }
    }

    public bool TryTakeRecord(ItemRequest request, out EventRecordEntry record)
    {
        record = null;
        try
        {
            lock (syncRoot)
            {
                PurgeStale();
                if (pendingRecords.Count < 1)
                {
                    return false;
                }

                // Matching runs from strictest to loosest: exact time, then within 1.5 s either
                // way, then same minute and second in any hour. The first hit in list order wins
                // and is removed, so a record pairs with at most one request.
                if ((record = pendingRecords.FirstOrDefault((EventRecordEntry r) => r.o == request.aa_)) != null)
                {
                    pendingRecords.Remove(record);
                    return true;
                }

                if ((record = pendingRecords.FirstOrDefault((EventRecordEntry r) => (request.aa_ - r.o).Duration().TotalMilliseconds <= 1500)) != null)
                {
                    pendingRecords.Remove(record);
                    return true;
                }

                // This last tier ignores hour and date, so a record 60 minutes away still matches.
                // The purge normally keeps only records within five minutes.
                if ((record = pendingRecords.FirstOrDefault((EventRecordEntry r) => r.o.Minute == request.aa_.Minute && r.o.Second == request.aa_.Second)) != null)
                {
                    pendingRecords.Remove(record);
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bi(31073), ServiceName, ex));
            ErrorHandler.bs_.a(ex);
        }

        return false;
    }

    /// <summary>
    /// Runs at most once a minute, so a record may stay up to about six minutes old. Duration()
    /// makes records dated in the future expire as well.
    /// </summary>
    private void PurgeStale()
    {
        DateTime now = DateTime.Now;
        TimeSpan timeSpan = now - lastPurgeTime;
        if (!(timeSpan.TotalMinutes < 1.0))
        {
            pendingRecords.RemoveAll((EventRecordEntry r) => (now - r.o).Duration().TotalMinutes > 5.0);
            lastPurgeTime = now;
        }
    }

    private void TrimOverflow()
    {
        // Caps the buffer at 10000 records by dropping the oldest. The log fires on the first drop
        // and then every 1000th (1, 1000, 2000, ...).
        if (pendingRecords.Count >= 10000)
        {
            pendingRecords.RemoveAt(0);
            if (1 == ++droppedCount || droppedCount % 1000 == 0)
            {
                Logger.j(ServiceName + StringTable.bi(31018) + string.Format(StringTable.bi(30916), droppedCount));
            }
        }
    }

    internal EventRecordBuffer(ServiceHost host)
        : base(host)
    {
        syncRoot = new object();
        pendingRecords = new List<EventRecordEntry>();
        lastPurgeTime = DateTime.Now;
    }

    protected override void SubscribeToEvents()
    {
        EventLogSource.a.alb += OnEventRecordWritten;
    }
}

internal sealed class ItemMonitorService : ComponentBase
{
    private iv itemSource;
    private ItemDispatcher dispatcher;
    private EventRecordBuffer recordBuffer;

    internal ItemMonitorService(ServiceHost host)
        : base(host)
    {
    }

    private ServiceHost Host
    {
        get
        {
            return (ServiceHost)ad_;
        }
    }

    protected override string ServiceName
    {
        get
        {
            return StringTable.bi(32377);
        }
    }

    protected override void InitializeComponents()
    {
        recordBuffer = new EventRecordBuffer(Host);
        // The buffer is started before the processing thread, so records arrive before the first
        // lookup.
        recordBuffer.a();
        itemSource = new iv(Host);
        dispatcher = new ItemDispatcher(AppContext.ce_.t.i, 5);
        AppContext.ce_.t.a += OnSourceChanged;
        new Thread(ProcessLoop)
        {
            IsBackground = true
        }.Start();
    }

    /// <summary>
    /// Polls the item source once a second. Any exception ends the loop for good after being
    /// reported.
    /// </summary>
    private void ProcessLoop()
    {
        Logger.l(ServiceName + StringTable.bi(32321));
        try
        {
            while (true)
            {
                Thread.Sleep(1000);
                ItemRequest[] items = itemSource.aq_;
                for (int i = 0; i < items.Length; i++)
                {
                    ItemRequest item = items[i];
                    BlockEntry value = new BlockEntry
                    {
                        abp = item.a(Host.v, Host.w)
                    };
                    // A matched item takes its details from the log record and is forwarded
                    // directly, skipping the dispatcher.
                    if (recordBuffer.TryTakeRecord(item, out EventRecordEntry event2))
                    {
                        value.j = ((EventPropertyReader)event2).b;
                        value.abs = ((EventPropertyReader)event2).c;
                        b(bg, value);
                        continue;
                    }

                    // The dispatcher collections are walked after each unmatched item, not once
                    // per pass.
                    dispatcher.a(value);
                    ArrayHelper.a<BlockEntry>(dispatcher.cl_, ForwardEntry);
                    ArrayHelper.a<BlockEntry>(dispatcher.cl_, DispatchEntry);
                    ArrayHelper.a<BlockEntry>(dispatcher.cm_, DispatchPendingEntry);
                }
            }
        }
        catch (Exception exception)
        {
            ErrorHandler.bs_.a(exception);
        }
    }

    private void OnSourceChanged(object sender, EventArgs e)
    {
        dispatcher.awd = AppContext.ce_.t.i;
    }

    private void ForwardEntry(BlockEntry entry)
    {
        b(bg, entry);
    }

    private void DispatchEntry(BlockEntry entry)
    {
        dispatcher.c(entry);
    }

    private void DispatchPendingEntry(BlockEntry entry)
    {
        dispatcher.c(entry);
    }
}
