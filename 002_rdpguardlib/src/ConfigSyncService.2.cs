using System;
using System.Linq;
using System.Threading;

internal sealed class ConfigSyncService : WorkerBase2
{
    private static readonly Lazy<ConfigSyncService> lazyInstance = new Lazy<ConfigSyncService>(() => new ConfigSyncService());

    private Thread workerThread;

    internal static ConfigSyncService Instance
    {
        get
        {
            return lazyInstance.Value;
        }
    }

    protected override string ServiceName
    {
        get
        {
            return StringTable.bi(31516);
        }
    }

    protected override void StartWorkerThread()
    {
        workerThread = new Thread(SyncLoop)
        {
            IsBackground = true
        };
        workerThread.Start();
    }

    /// <summary>
    /// Interrupting the thread wakes it from its long sleep, and the ThreadInterruptedException
    /// handler ends it. A new thread starts only when o is set.
    /// </summary>
    public void Restart()
    {
        if (workerThread != null)
        {
            workerThread.Interrupt();
            workerThread = null;
        }

        if (AppContext.ce_.ao.o)
        {
            SyncStore.k_.a();
            StartWorkerThread();
        }
    }

    private void SyncLoop()
    {
        try
        {
            Logger.l(ServiceName + StringTable.bi(31419));
            try
            {
                // Configuration is applied once per thread start. A failure is logged and syncing
                // still continues.
                ApplyConfiguration(AppContext.ce_.ao);
            }
            catch (Exception ex)
            {
                Logger.j(string.Format(StringTable.bi(31345), ServiceName, ex));
            }

            while (true)
            {
                try
                {
                    RequestSync();
                }
                catch (Exception ex)
                {
                    Logger.j(string.Format(StringTable.bi(31287), ServiceName, ex));
                }

                // 82800000 ms is 23 hours between sync requests.
                Thread.Sleep(82800000);
            }
        }
        catch (ThreadInterruptedException)
        {
        }
    }

    /// <summary>
    /// Sends the current entries and machine identity. The reply is handled asynchronously in
    /// OnSyncCompleted.
    /// </summary>
    private void RequestSync()
    {
        if (!AppContext.ce_.ao.o)
        {
            return;
        }

        RequestPayload payload = new RequestPayload();
        payload.h = AppContext.ce_.ao.f.Select((ConfigEntry entry) => entry.axt).ToArray();
        payload.i = SourceCatalog.b;
        payload.j = AppContext.ce_.ao.m;
        payload.m = AppContext.ce_.ao.n;
        payload.o = MachineIdentity.bt_;
        payload.p = MachineIdentity.bu_;
        payload.u = ProfileTable.b[AppContext.ce_.ao.adu];
        Dispatcher.c(new SyncMessage(payload)
        {
            at = OnSyncCompleted
        });
    }

    /// <summary>
    /// Replaces the stored list for key only when the set differs in either direction. Returns true
    /// if anything was replaced. Order changes alone do not count as a change.
    /// </summary>
    private bool ApplyTargets(DeliveryTarget[] targets, string label, string key)
    {
        DeliveryTarget[] stored = SyncStore.k_.c(key);
        DeliveryTarget[] added = targets.Except(stored).ToArray();
        DeliveryTarget[] removed = stored.Except(targets).ToArray();
        Logger.i(string.Concat(
            string.Format(StringTable.bi(31240), targets.Length, label),
            string.Format(StringTable.bi(30131), added.Length, removed.Length)));

        if (removed.Any() || added.Any())
        {
            SyncStore.k_.x(key);
            SyncStore.k_.i(targets, key, AppContext.ce_.ao.i);
        }

        return removed.Any() || added.Any();
    }

    /// <summary>
    /// Each pair clears a store section first and then refills it only when o and the matching flag
    /// allow. A disabled setting therefore leaves the section empty.
    /// </summary>
    private void ApplyConfiguration(ConfigSnapshot config)
    {
        SyncStore.k_.w();
        if (config.o && config.g.Any())
        {
            SyncStore.k_.v(config.g);
        }

        SyncStore.k_.o();
        if (config.o && config.k)
        {
            SyncStore.k_.n();
        }

        SyncStore.k_.r();
        if (config.o && config.l)
        {
            SyncStore.k_.q();
        }

        SyncStore.k_.u();
        if (config.o)
        {
            SyncStore.k_.t();
        }
    }

    public void UpdateConfiguration(ConfigSnapshot previous, ConfigSnapshot current)
    {
        // If o is off or any of d, i or j changed, the stored state is reset and nothing is
        // re-applied.
        if (!current.o || previous.d != current.d || previous.i != current.i || previous.j != current.j)
        {
            SyncStore.k_.y();
            return;
        }

        SyncStore.k_.a();
        // Drops stored lists for entries whose axt no longer appears in the current configuration.
        ArrayHelper.a<ConfigEntry>(
            previous.f.Where((ConfigEntry entry) => !current.f.Any((ConfigEntry other) => entry.axt == other.axt)),
            (ConfigEntry entry) => SyncStore.k_.x(entry.i));
        ApplyConfiguration(current);
    }

    private void OnSyncCompleted(object sender, EventArgs e)
    {
        SyncMessage message = (SyncMessage)sender;
        if (message.ci_)
        {
            // Groups from k, l and n are merged into every entry's targets.
            DeliveryTarget[] sharedTargets = message.v.k.Select((EntryGroup group) => new DeliveryTarget(group))
                .Concat(message.v.l.Select((EntryGroup group) => new DeliveryTarget(group))
                    .Concat(message.v.n.Select((EntryGroup group) => new DeliveryTarget(group))))
                .ToArray();

            bool changed = false;
            ConfigEntry[] entries = message.v.g;
            for (int i = 0; i < entries.Length; i++)
            {
                ConfigEntry entry = entries[i];
                DeliveryTarget[] targets = entry.axw.Select((EntryGroup group) => new DeliveryTarget(group)).ToArray();
                // Per-group targets take priority. Names in axv are used only when c reports the
                // groups empty.
                if (ArrayHelper.c(targets))
                {
                    targets = entry.axv.Select((string name) => DeliveryTarget.i(name)).ToArray();
                }

                if (sharedTargets.Any())
                {
                    targets = EntryMerger.a(targets, sharedTargets);
                }

                // An entry that ends with no targets is skipped, so its stored list is left as it
                // was.
                if (targets.Any())
                {
                    changed |= ApplyTargets(targets, entry.axu, entry.i);
                }
            }

            if (changed)
            {
                ChangeTracker.m();
            }

            // Target lists are cleared before the entries are saved to the app context, so only
            // the settings are kept, not the lists.
            ArrayHelper.a<ConfigEntry>(message.v.g, (ConfigEntry item) => item.axv = null);
            ArrayHelper.a<ConfigEntry>(message.v.g, (ConfigEntry item) => item.axw = null);
            if (message.v.g.Length != 0)
            {
                AppContext.ce_.d(new AppContext.ChangeEventArgs((ConfigSnapshot config) => config.f = message.v.g));
            }
        }

        // Runs whether or not the sync succeeded.
        SyncStore.k_.d();
        Logger.i(string.Format(StringTable.bi(29918), SyncStore.k_.n_));
    }
}
