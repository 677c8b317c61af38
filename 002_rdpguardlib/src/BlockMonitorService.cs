/*
 * Runs a single monitoring service that, on activation, builds each enabled monitor from the
 * settings, routes its detections into HandleAlerts and its clearances into HandleRemovals, and
 * starts a background polling loop. HandleAlerts drops null or invalid alerts, logs the rest,
 * re-dispatches them, and stores each ready alert in either the rule cache or the item cache.
 * HandleRemovals takes alerts back out of whichever cache holds them. Every 500 ms the loop traces
 * frequent items and due rule entries through NotificationHub and discards stale items. Settings
 * and rule change events keep both caches in line with the configuration after startup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using rdpguard_plugin_api;

internal sealed class BlockMonitorService : ActiveMonitorBase
{
    /// <summary>
    /// Lazy&lt;T&gt; uses thread-safe initialization by default, so concurrent first reads of
    /// Instance still construct only one service; the base receives null settings.
    /// </summary>
    private static readonly Lazy<BlockMonitorService> InstanceBuilder =
        new Lazy<BlockMonitorService>(() => new BlockMonitorService(null));

    /// <summary>
    /// HandleAlerts offers each alert to this cache first; only alerts that Record declines go to
    /// itemCache.
    /// </summary>
    private readonly RuleCache ruleCache;

    /// <summary>
    /// Assigned in Activate rather than the constructor, so it is null until activation has run.
    /// </summary>
    private ItemCache itemCache;

    /// <summary>
    /// Receives the re-dispatched alerts instead of Updated when HandleAlerts is called with direct
    /// set to true.
    /// </summary>
    internal EventHandler<PayloadEnvelope> DirectUpdated;

    /// <summary>
    /// Passing a factory rather than a built monitor lets BuildEngine skip construction for
    /// disabled settings and catch constructor failures.
    /// </summary>
    private delegate ActiveMonitorBase ConnectorFactory();

    private BlockMonitorService(SettingsBase settings) : base(settings)
    {
        ruleCache = new RuleCache();
    }

    internal static BlockMonitorService Instance => InstanceBuilder.Value;

    protected override string DisplayName => StringTable.Get(53658);

    protected override void Activate()
    {
        try
        {
            // Created before rules load and change handlers attach, because OnRulesChanged clears
            // this cache and the polling loop reads it.
            itemCache = CreateItemCache();

            // Loads the filters once before subscribing, so later Changed events replace an
            // already populated rule set.
            UpdateRules();
            ServiceSettings2.Instance.Rules.Changed += OnRulesChanged;
            NotificationHub.SessionStarted += OnRulesReceived;

            Logger.Info(SystemReport.OperatingSystemInfo ?? "");

            // Each call builds a monitor only when its settings are enabled; a failure is logged
            // inside BuildEngine and the remaining monitors are still built.
            BuildEngine(ServiceSettings2.Instance.Strategy, () => new EventRelayTask(ServiceSettings2.Instance.Strategy));
            BuildEngine(ServiceSettings2.Instance.Limit, () => ItemMonitorFactory.Create(ServiceSettings2.Instance.Limit));
            BuildEngine(ServiceSettings2.Instance.Threshold, BuildThresholdMonitor);
            BuildEngine(ServiceSettings2.Instance.Target, BuildSipSession);
            BuildEngine(ServiceSettings2.Instance.Owner, () => KeymapMonitorFactory.Create(ServiceSettings2.Instance.Owner));
            BuildEngine(ServiceSettings2.Instance.Quota, () => ProviderFactory.Create(ServiceSettings2.Instance.Quota));
            BuildEngine(ServiceSettings2.Instance.Counter, BuildCounterMonitor);
            BuildEngine(ServiceSettings2.Instance.Mode, () => new EventLogMonitor(ServiceSettings2.Instance.Mode));
            BuildEngine(ServiceSettings2.Instance.Profile, BuildEventLogWatchTask);
            BuildEngine(ServiceSettings2.Instance.Backoff, () => ConfigWorkerBase.Create(ServiceSettings2.Instance.Backoff));
            BuildEngine(ServiceSettings2.Instance.Tracker, BuildEventLogWatcher);
            BuildEngine(ServiceSettings2.Instance.Retry, () => new ChannelSubscription(ServiceSettings2.Instance.Retry));
            BuildEngine(ServiceSettings2.Instance.Scope, () => new ScopeMonitor(ServiceSettings2.Instance.Scope));

            // These engines start without an IsEnabled check, and only their Updated callback is
            // wired.
            StartLogBasedEngines();

            // A background thread does not keep the process alive once foreground threads end; the
            // loop itself never returns.
            new Thread(BlocksSetRoutine) {IsBackground = true}.Start();

            if (ServiceSettings2.Instance.ServiceEnabled.IsOn)
            {
                PollingWorker.Instance.Start2();
            }

            if (ServiceSettings2.Instance.CurrentPage.PollingSyncEnabled)
            {
                PollingSyncService.Instance.Start2();
            }

            // Initialize always runs; Start2 runs only when background sync is enabled.
            BackgroundSyncService.Instance.Initialize();

            if (ServiceSettings2.Instance.CurrentPage.BackgroundSyncEnabled)
            {
                BackgroundSyncService.Instance.Start2();
            }

            SyncStore.Instance.Synchronize();
            PolicyStore.Instance.Reload();
        }
        catch (Exception ex)
        {
            // Any exception during activation is reported and the Windows service named by the
            // string table is asked to stop, leaving monitors started so far unstopped.
            Diagnostics2.Current.Report(ex, null);
            new ServiceController(StringTable.Get(51007)).Stop();
        }
    }

    /// <summary>
    /// The lambdas capture the new cache, so a later settings change updates it in place; changing
    /// DefaultHours from 24 to 48 sets MaxAgeHours to 48 without rebuilding the cache.
    /// </summary>
    private ItemCache CreateItemCache()
    {
        var cache = new ItemCache(ServiceSettings2.Instance.DefaultHours.IntValue, ServiceSettings2.Instance.RetryCount.IntValue);

        ServiceSettings2.Instance.DefaultHours.Changed += (sender, e) => cache.MaxAgeHours = ServiceSettings2.Instance.DefaultHours.IntValue;
        ServiceSettings2.Instance.RetryCount.Changed += (sender, e) => cache.MinHitCount = ServiceSettings2.Instance.RetryCount.IntValue;

        return cache;
    }

    /// <summary>
    /// The result of ReplaceRules decides whether OnRulesChanged clears the item cache.
    /// </summary>
    private bool UpdateRules()
    {
        return ruleCache.ReplaceRules(ServiceSettings2.Instance.Filters);
    }

    private void StartLogBasedEngines()
    {
        // Select is lazy, so each monitor is built just as ForEach reaches it; an exception here
        // reaches Activate's catch and stops the service.
        var monitors = EngineLoader.Engines
            .Where(x => x is IExternalLogBasedEngine)
            .Select(x => BuildLogBasedMonitor(x));

        EnumerableExtensions.ForEach(monitors, x => x.Start2());
    }

    private void BlocksSetRoutine()
    {
        Logger.Debug(DisplayName + StringTable.Get(50686));

        while (true)
        {
            // Sets the 500 ms polling period for every pass below.
            Thread.Sleep(500);

            try
            {
                // Each frequent item is traced and then removed, so it is not traced again on the
                // next pass.
                foreach (var item in itemCache.FrequentItems)
                {
                    NotificationHub.Trace(item, false);
                    itemCache.Remove(item);
                }

                // Flush takes the current time and returns the entries due by then, each traced
                // with its own stored timestamp.
                foreach (var pending in ruleCache.Flush(DateTime.Now))
                {
                    NotificationHub.TraceWithTime(pending.Sample, pending.Options, pending.Timestamp, false);
                }

                // The full set of active records is pushed on every pass, not only those that
                // changed.
                NotificationHub.SyncRules(RecordHub.Instance.Items.Where(x => x.IsActive).ToArray(), false);

                // Stale items are logged with address, attempt count and time, then dropped
                // without being traced.
                foreach (var stale in itemCache.StaleItems)
                {
                    Logger.Debug(DisplayName + StringTable.Get(49356) + stale.Protocol + StringTable.Get(49377) +
                                 string.Format(StringTable.Get(49475), stale.Address, stale.Attempts, stale.Time));
                    itemCache.Remove(stale);
                }
            }
            catch (Exception ex)
            {
                // After an error the loop waits an extra 5 seconds, so a fault that keeps
                // recurring is logged roughly every 5.5 seconds instead of every 500 ms.
                Logger.Error(string.Format(StringTable.Get(51485), DisplayName, ex));
                Thread.Sleep(5000);
            }
        }
    }

    private void BuildEngine(SettingsBase settings, ConnectorFactory factory)
    {
        // Uses a default message from the string table as the log template.
        BuildEngine(settings, factory, StringTable.Get(51508));
    }

    private void BuildEngine(SettingsBase settings, ConnectorFactory factory, string message)
    {
        try
        {
            if (settings.IsEnabled)
            {
                var monitor = factory();
                // Both callbacks are assigned with =, which replaces any handler already set on
                // the monitor.
                monitor.Updated = (sender, e) => HandleAlerts(e, message);
                monitor.Removed = (sender, e) => HandleRemovals(e);
                monitor.Start2();
            }
        }
        catch (Exception ex)
        {
            Logger.Error(string.Format(StringTable.Get(51577), settings.TypeName, ex));
        }
    }

    private ActiveMonitorBase BuildThresholdMonitor()
    {
        // Detected alerts are handled as direct, while alerts raised through Updated take the
        // non-direct path that BuildEngine wires.
        return new ThresholdMonitor(ServiceSettings2.Instance.Threshold) {Detected = OnThresholdAlerts};
    }

    private ActiveMonitorBase BuildSipSession()
    {
        var session = SipSessionBase.Create(ServiceSettings2.Instance.Target);
        // Only the session events switched on in the target payload get a handler; the rest are
        // left unassigned.
        var triggers = ServiceSettings2.Instance.Target.Payload;

        if (triggers.Started)
        {
            session.Started = OnSessionStarted;
        }

        if (triggers.Stopped)
        {
            session.Stopped = OnSessionStopped;
        }

        if (triggers.MessageReceived)
        {
            session.MessageReceived = OnMessageReceived;
        }

        if (triggers.MessageSent)
        {
            session.MessageSent = OnMessageSent;
        }

        if (triggers.Ringing)
        {
            session.Ringing = OnRinging;
        }

        if (triggers.Answered)
        {
            session.Answered = OnAnswered;
        }

        if (triggers.Hangup)
        {
            session.Hangup = OnHangup;
        }

        return session;
    }

    private ActiveMonitorBase BuildCounterMonitor()
    {
        // Detected events feed HandleAlerts and cleared events feed HandleRemovals, for both the
        // primary and the secondary condition.
        var monitor = CounterMonitor.Create(ServiceSettings2.Instance.Counter);
        monitor.PrimaryDetected = OnPrimaryDetected;
        monitor.PrimaryCleared = OnPrimaryCleared;
        monitor.SecondaryDetected = OnSecondaryDetected;
        monitor.SecondaryCleared = OnSecondaryCleared;
        return monitor;
    }

    private ActiveMonitorBase BuildEventLogWatchTask()
    {
        return new EventLogWatchTask(ServiceSettings2.Instance.Profile) {FailureNotified = OnFailureNotified};
    }

    private ActiveMonitorBase BuildEventLogWatcher()
    {
        return new EventLogWatcher2(ServiceSettings2.Instance.Tracker) {RecordWritten = OnRecordWritten};
    }

    /// <summary>
    /// For example, an envelope holding a null alert, an alert with an invalid address and one
    /// valid alert logs an error, logs a debug line, and passes on only the valid alert.
    /// </summary>
    internal void HandleAlerts(PayloadEnvelope envelope, string message, bool direct = false)
    {
        try
        {
            var alerts = envelope?.Items;

            // A null envelope or an empty item array is logged as an error and nothing is
            // dispatched or cached.
            if (alerts == null || alerts.Length == 0)
            {
                Logger.Error(DisplayName + StringTable.Get(46726) + message + StringTable.Get(46790));
                return;
            }

            var validAlerts = new List<Alert>(alerts.Length);

            for (var i = 0; i < alerts.Length; i++)
            {
                var alert = alerts[i];

                if (alert is null)
                {
                    Logger.Error(string.Format(StringTable.Get(46784), DisplayName, i, message));
                }
                else if (alert.Address is null)
                {
                    Logger.Error(string.Format(StringTable.Get(46863), DisplayName, i) + StringTable.Get(46119) + alert.Time +
                                 StringTable.Get(46122) + alert.Protocol + StringTable.Get(46144) + message + StringTable.Get(46790));
                }
                else if (!alert.Address.IsValid)
                {
                    Logger.Debug(string.Format(StringTable.Get(46198), DisplayName, i) +
                                 string.Format(StringTable.Get(46062), alert.Time, alert.Protocol, alert.Address, message));
                }
                else
                {
                    validAlerts.Add(alert);
                }
            }

            // Valid alerts are written through IpMasker even when the file watcher is off.
            validAlerts.ForEach(x => IpMasker.WriteMasked(FormatMessage(x, message)));

            // When not watching, processing stops after logging: no dispatch, no caching and no
            // queueing.
            if (!FileWatcher.Instance.IsWatching)
            {
                return;
            }

            if (validAlerts.Count > 0)
            {
                // The new envelope carries the original metadata but only the valid alerts.
                Dispatch(direct ? DirectUpdated : Updated, new PayloadEnvelope(validAlerts.ToArray()) {Metadata = envelope.Metadata});
            }

            // Every valid alert has already been dispatched; only those EnsureReady accepts are
            // cached and queued.
            var readyAlerts = validAlerts.Where(x => NotificationHub.EnsureReady(x.Address, false)).ToArray();

            foreach (var alert in readyAlerts)
            {
                // The third argument is true for non-direct alerts; an alert the rule cache does
                // not take is counted in the item cache.
                if (!ruleCache.Record(alert, DateTime.Now, !direct))
                {
                    itemCache.Add(alert);
                }
            }

            if (ServiceSettings2.Instance.ServiceEnabled.IsOn)
            {
                // Only ready alerts are queued, and only while the service setting is on.
                PollingWorker.Instance.Enqueue(readyAlerts);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(string.Format(StringTable.Get(45090), DisplayName, ex));
        }
    }

    private static string FormatMessage(Alert alert, string message)
    {
        // string.Concat treats null as empty, so the user and details segments vanish when those
        // fields are empty; the message template has two placeholders, replaced with the formatted
        // address and the protocol.
        return string.Concat(
            alert.Time,
            StringTable.Get(45196),
            message.Replace(StringTable.Get(45199), alert.Address.Format()).Replace(StringTable.Get(45236), alert.Protocol),
            string.IsNullOrEmpty(alert.UserName) ? null : StringTable.Get(45235) + alert.UserName,
            string.IsNullOrEmpty(alert.Details) ? null : StringTable.Get(45218) + alert.Details);
    }

    private void HandleRemovals(PayloadEnvelope envelope)
    {
        try
        {
            // Read once, so every alert in this envelope sees the same watching state.
            var watching = FileWatcher.Instance.IsWatching;
            var filter = new EventFilter(ServiceSettings2.Instance.Entries.FilterPatterns);

            foreach (var alert in envelope.Items)
            {
                // One protocol, matched without regard to case, never removes anything from the
                // caches.
                var isExcludedProtocol = alert.Protocol.Equals(StringTable.Get(45371), StringComparison.OrdinalIgnoreCase);

                // Short-circuiting leaves both caches untouched when not watching or for the
                // excluded protocol; otherwise the alert is removed from the rule cache if it
                // holds it, else from the item cache.
                var removed = watching && !isExcludedProtocol &&
                              (ruleCache.Contains(alert) ? ruleCache.Remove(alert) : itemCache.Remove(alert));

                // An alert is logged when it was removed, or when removal logging is on and the
                // envelope metadata does not match the filter patterns.
                if (removed || (ServiceSettings2.Instance.Entries.LogRemovals && !filter.Matches(envelope.Metadata)))
                {
                    var text = string.Format(StringTable.Get(45355), alert.Address, alert.Protocol);

                    if (removed)
                    {
                        // The extra suffix marks log lines for alerts that were actually removed
                        // from a cache.
                        text += StringTable.Get(45460);
                    }

                    Logger.Info(text);
                }
            }

            if (watching)
            {
                // Removals are forwarded to listeners only while watching, even if no alert was
                // removed from a cache.
                Dispatch(Removed, envelope);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(string.Format(StringTable.Get(45443), DisplayName, ex));
        }
    }

    private void OnRulesChanged(object sender, EventArgs e)
    {
        if (UpdateRules())
        {
            // Counts collected under the old rules are discarded only when ReplaceRules reports
            // that the rules were replaced.
            itemCache.Clear();
        }
    }

    private void OnRulesReceived(object sender, ItemsEventArgs e)
    {
        // Items received at session start refresh the rule cache with the current time.
        ruleCache.UpdateFromRules(e.Items, DateTime.Now);
    }

    private FileLogMonitor BuildLogBasedMonitor(IExternalEngine engine)
    {
        // Engines reach this method only after the IExternalLogBasedEngine filter, so the as cast
        // yields a non-null engine.
        return new FileLogMonitor(engine as IExternalLogBasedEngine) {Updated = OnExternalEngineAlerts};
    }

    private void OnExternalEngineAlerts(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(45558));
    }

    private void OnThresholdAlerts(object sender, PayloadEnvelope e)
    {
        // Handlers that pass true send their alerts to DirectUpdated and tell the rule cache the
        // alert is direct.
        HandleAlerts(e, StringTable.Get(48645), true);
    }

    private void OnSessionStarted(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(48752));
    }

    private void OnSessionStopped(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(48852));
    }

    private void OnMessageReceived(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(48877), true);
    }

    private void OnMessageSent(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(49011), true);
    }

    private void OnRinging(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(49044), true);
    }

    private void OnAnswered(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(49090), true);
    }

    private void OnHangup(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(48254), true);
    }

    private void OnPrimaryDetected(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(48267));
    }

    private void OnPrimaryCleared(object sender, PayloadEnvelope e)
    {
        HandleRemovals(e);
    }

    private void OnSecondaryDetected(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(48320));
    }

    private void OnSecondaryCleared(object sender, PayloadEnvelope e)
    {
        HandleRemovals(e);
    }

    private void OnFailureNotified(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(48401), true);
    }

    private void OnRecordWritten(object sender, PayloadEnvelope e)
    {
        HandleAlerts(e, StringTable.Get(48393), true);
    }
}
