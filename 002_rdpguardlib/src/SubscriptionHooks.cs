using System;
using System.Linq;
using System.Threading;

/// <summary>
/// Routes protection-service events to the configured notification actions, turning each matching
/// event into a task on one of two message channels.
/// </summary>
internal static class SubscriptionHooks
{
    private static readonly object SyncRoot = new object();
    private static readonly string ChannelName = StringTable.Get(7610);

    private static readonly MessageChannel Channel = new MessageChannel(ChannelName);

    private static readonly MessageChannel ControlChannel = new MessageChannel(StringTable.Get(58988));

    /// <summary>
    /// Both channels are started before any handler is attached, so an event raised right after
    /// subscribing can already be enqueued.
    /// </summary>
    public static void Initialize()
    {
        SubscriptionHooks.Channel.Start4();
        SubscriptionHooks.ControlChannel.Start4();
        SubscriptionHooks.Subscribe();
    }

    /// <summary>
    /// Any exception while attaching handlers is logged rather than thrown, which can leave only
    /// some handlers attached.
    /// </summary>
    private static void Subscribe()
    {
        try
        {
            NotificationHub.SessionStarted += new EventHandler<ItemsEventArgs>(delegate (object sender, ItemsEventArgs e)
            {
                SettingsEntry[] entries = ElementStore.GetElements(ProviderKind.Started);
                CacheEntry[] items = e.Items;
                // Only items whose alert is enabled are passed on; an event with no enabled items
                // still calls Dispatch with an empty array, which sends no tasks.
                SubscriptionHooks.Dispatch(entries, items.Where<CacheEntry>(item => item.Alert.IsEnabled).ToArray<CacheEntry>());
            });
            NotificationHub.SessionStopped += new EventHandler<ItemsEventArgs>(delegate (object sender, ItemsEventArgs e)
            {
                SettingsEntry[] entries = ElementStore.GetElements(ProviderKind.Stopped);
                CacheEntry[] items = e.Items;
                SubscriptionHooks.Dispatch(entries, items.Where<CacheEntry>(item => item.Alert.IsEnabled).ToArray<CacheEntry>());
            });
            NotificationHub.Flushed += new EventHandler(delegate (object sender, EventArgs e)
            {
                SubscriptionHooks.Dispatch(ElementStore.GetElements(ProviderKind.Flushed));
            });
            BlockMonitorService.Instance.Removed += new EventHandler<PayloadEnvelope>(SubscriptionHooks.HandleRemoved);
            BlockMonitorService.Instance.Updated += new EventHandler<PayloadEnvelope>(delegate (object sender, PayloadEnvelope e)
            {
                // Updated and DirectUpdated (alerts of direct sources) share one path;
                // DirectUpdated passes force as true to the paged triggers.
                PageStore.Save(e, false);
            });
            BlockMonitorService.Instance.DirectUpdated += new EventHandler<PayloadEnvelope>(delegate (object sender, PayloadEnvelope e)
            {
                PageStore.Save(e, true);
            });
        }
        catch (Exception ex)
        {
            Logger.Error(string.Format(StringTable.Get(4526), SubscriptionHooks.ChannelName, ex));
        }
    }

    private static void HandleRemoved(object sender, PayloadEnvelope envelope)
    {
        try
        {
            // Each removal action has its own filter, built from its stored payload, and decides
            // per alert whether to send.
            foreach (SettingsEntry entry in ElementStore.GetElements(ProviderKind.Removed))
            {
                EventFilter filter = new EventFilter(((Base64Credential)entry.Provider.Store).Payload);
                Alert[] items = envelope.Items;
                for (int i = 0; i < items.Length; i++)
                {
                    Alert alert = items[i];
                    // These keys are written only when absent, so the first alert's values stay in
                    // the shared metadata and later alerts in the same envelope are filtered
                    // against them.
                    if (!envelope.Metadata.ContainsKey(StringTable.Get(7696)))
                    {
                        envelope.Metadata[StringTable.Get(7696)] = alert.Address.ToString();
                    }
                    if (!envelope.Metadata.ContainsKey(StringTable.Get(7693)))
                    {
                        envelope.Metadata[StringTable.Get(7693)] = alert.Source.GetName();
                    }
                    if (!filter.IsFiltered(envelope.Metadata))
                    {
                        SubscriptionHooks.Dispatch(new SettingsEntry[]
                        {
                            entry
                        }, new CacheEntry[]
                        {
                            new CacheEntry
                            {
                                Alert = alert
                            }
                        });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(string.Format(StringTable.Get(7735), SubscriptionHooks.ChannelName, ex));
        }
    }

    /// <summary>
    /// Does nothing while the file watcher is not watching, so events raised then are dropped, not
    /// queued later.
    /// </summary>
    public static void Dispatch(SettingsEntry[] entries, object payload = null)
    {
        if (!FileWatcher.Instance.IsWatching)
        {
            return;
        }
        bool flag = false;
        try
        {
            // One lock covers all entries, so tasks from concurrent events are never interleaved
            // within a single Dispatch call.
            Monitor.Enter(SyncRoot, ref flag);
            foreach (SettingsEntry entry in entries)
            {
                // A failure for one entry is logged with its target's name and does not stop the
                // remaining entries.
                try
                {
                    if (payload is CacheEntry[])
                    {
                        EnumerableExtensions.ForEach<CacheEntry>((CacheEntry[])payload, delegate (CacheEntry item)
                        {
                            SubscriptionHooks.Send(BackgroundTask.Create(entry.Target.GetKey(), item));
                        });
                    }
                    else if (payload is BaseDocument)
                    {
                        SubscriptionHooks.Send(BackgroundTask.Create(entry.Target.GetKey(), (BaseDocument)payload));
                    }
                    else
                    {
                        // Any payload that is neither a cache entry array nor a document,
                        // including null, yields a task with no payload.
                        SubscriptionHooks.Send(BackgroundTask.Create(entry.Target.GetKey(), null));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format(StringTable.Get(7719), new object[]
                    {
                        entry.Target.GetName(),
                        SubscriptionHooks.ChannelName,
                        ex
                    }));
                }
            }
        }
        finally
        {
            if (flag)
            {
                Monitor.Exit(SyncRoot);
            }
        }
    }

    public static bool Send(BackgroundTask task)
    {
        // Control messages go on their own channel so they are not queued behind ordinary tasks.
        return ((task is ControlMessage) ? SubscriptionHooks.ControlChannel : SubscriptionHooks.Channel).TryEnqueue(task);
    }
}
