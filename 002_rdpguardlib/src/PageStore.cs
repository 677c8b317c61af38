using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal static class PageStore
{
    /// <summary>
    /// Triggers keeps per-entry throttling state between saves; the lock guards it against
    /// concurrent Updated and Rechecked events.
    /// </summary>
    private static readonly object SyncRoot = new object();

    private static readonly Dictionary<SettingsEntry, ScriptedTrigger> Triggers = new Dictionary<SettingsEntry, ScriptedTrigger>();

    public static void Save(PayloadEnvelope envelope, bool force = false)
    {
        try
        {
            SettingsEntry[] array = ElementStore.GetElements(ProviderKind.Paged);
            bool flag = false;
            try
            {
                Monitor.Enter(PageStore.SyncRoot, ref flag);
                // Triggers for entries no longer configured are dropped first, so a removed and
                // re-added entry starts with fresh state.
                foreach (SettingsEntry key in PageStore.Triggers.Keys.Except(array).ToArray<SettingsEntry>())
                {
                    PageStore.Triggers.Remove(key);
                }
                // One timestamp is taken for the whole pass, so every trigger judges the same
                // event at the same instant.
                DateTime utcNow = DateTime.UtcNow;
                foreach (SettingsEntry entry in array)
                {
                    ScriptedTrigger trigger;
                    if (!PageStore.Triggers.TryGetValue(entry, out trigger))
                    {
                        trigger = new ScriptedTrigger((ScriptedCredential)entry.Provider.Store);
                        PageStore.Triggers.Add(entry, trigger);
                    }
                    foreach (Alert alert in envelope.Items)
                    {
                        // Dispatch is called while this lock is held, so the dispatch lock is
                        // always taken after this one on this path.
                        if (trigger.ShouldFire(alert, envelope.Metadata, force, utcNow))
                        {
                            CacheEntry[] arg = new CacheEntry[]
                            {
                                new CacheEntry
                                {
                                    Alert = alert
                                }
                            };
                            SubscriptionHooks.Dispatch(new SettingsEntry[]
                            {
                                entry
                            }, arg);
                        }
                    }
                }
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(PageStore.SyncRoot);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(string.Format(StringTable.Get(7776), ex));
        }
    }
}
