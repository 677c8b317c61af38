/*
 * Pairs site log entries with buffered logon events by timestamp and raises alerts for them.
 * Activate starts the event buffer, builds the locator and a cache whose maximum age tracks the
 * hours setting, then starts a background thread running Compute. Once a second Compute reads the
 * current entries. An entry with a matching logon event is raised at once, carrying that event's
 * provider and channel. An entry with no match goes into the cache, which decides when it is
 * raised and when it is dropped.
 */
using System;
using System.Threading;

internal sealed class EventLogMonitor : ActiveMonitorBase
{
    private EventRecordBuffer _rdpEvents;
    private ItemCache _cache;
    private SiteLogLocator _locator;

    private FlagSettings Settings => (FlagSettings)Host;

    internal EventLogMonitor(FlagSettings settings) : base(settings) { }

    /// <inheritdoc />
    protected override string DisplayName => StringTable.Get(22082);

    protected override void Activate()
    {
        _rdpEvents = new EventRecordBuffer(Settings);
        _rdpEvents.Start2();
        _locator = new SiteLogLocator(Settings);
        _cache = new ItemCache(ServiceSettings2.Instance.GetHours(1), 5);

        EventHandler handler = OnHoursChanged;
        ServiceSettings2.Instance.DefaultHours.Changed += handler;
        ServiceSettings2.Instance.Rules.Changed += handler;

        // A background thread does not keep the process alive, and the loop it runs only ends
        // through an exception.
        new Thread(new ThreadStart(Compute)) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Monitor site log entries in a loop and match them with logon events
    /// </summary>
    private void Compute()
    {
        Logger.Message(DisplayName + StringTable.Get(22356));
        try
        {
            RecordReader[] list = null;
            int index = 0;
            while (true)
            {
                // The one-second pause sets how often the entries are polled.
                Thread.Sleep(1000);

                list = _locator.Entries;
                index = 0;

                while (index < list.Length)
                {
                    RecordReader obj = list[index];
                    Alert item = new Alert { Address = obj.ResolveAddress(Settings.IsStrict, Settings.IsLegacy) };

                    // A matched event is removed from the buffer, so one logon event cannot pair
                    // with two entries.
                    if (_rdpEvents.TryTakeRecord(obj, out LogonEventInfo result))
                    {
                        item.Provider = result.Provider;
                        item.Channel = result.Channel;

                        RaiseOne(Updated, item);
                    }
                    else
                    {
                        _cache.Add(item);
                        // Frequent items are raised first and then removed from the cache, so the
                        // same group is not raised again on later passes.
                        EnumerableExtensions.ForEach(_cache.FrequentItems, RaiseAlert);
                        EnumerableExtensions.ForEach(_cache.FrequentItems, RemoveFromCache);
                        EnumerableExtensions.ForEach(_cache.StaleItems, RemoveFromCache);
                    }

                    index++;
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the endless loop, so after it is reported this monitor stops
            // polling.
            Diagnostics2.Current.Report(ex, null);
        }
    }

    private void OnHoursChanged(object sender, EventArgs e)
    {
        // This uses the same hour lookup as Activate, so a settings change applies the new cache
        // age without a restart.
        _cache.MaxAgeHours = ServiceSettings2.Instance.GetHours(1);
    }

    private void RaiseAlert(Alert item)
    {
        RaiseOne(Updated, item);
    }

    private void RemoveFromCache(Alert item)
    {
        _cache.Remove(item);
    }
}
