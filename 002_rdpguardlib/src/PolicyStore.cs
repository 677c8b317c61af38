/*
 * Provides the single policy entry store, whose entries feed a DNS cache of resolved address
 * ranges. Contains tests those resolved ranges instead of the raw entries. Each time the cache
 * reports new addresses, existing records that fall inside them are dropped and committed. After
 * that the journal is saved and syncing starts when the current page settings enable them.
 */
using System;
using System.IO;
using System.Linq;

internal sealed partial class PolicyStore : EntryStore2
{
    public static PolicyStore Instance => _instance.Value;
    private static readonly Lazy<PolicyStore> _instance = new Lazy<PolicyStore>(() => new PolicyStore());

    private readonly object _guard = new object();
    private PolicyStore() : base(StringTable.Get(61708))
    {
        // The cache starts from the entries already on disk and reports changes through
        // OnAddressesChanged.
        CleaningFileWatcher = new DnsCache(GetEntries(), Path.Combine(ServiceSettings2.Instance.FolderPath, StringTable.Get(61752)), OnAddressesChanged, null, null);
    }

    protected override bool IsFixed => true;
    public IpAddressRange[] Rules => CleaningFileWatcher.Addresses;

    private readonly DnsCache CleaningFileWatcher;

    public override bool Contains(IpAddressRange ip)
    {
        return HasEntry(Rules, ip);
    }

    private static bool HasEntry(IpAddressRange[] addresses, IpAddressRange ip)
    {
        return addresses.Any(x => x.IsIPv6 == ip.IsIPv6 && x.Start <= ip.Start && (x.IsRange ? x.End : x.Start) >= (ip.IsRange ? ip.End : ip.Start));
    }

    public HostSnapshot CreateSnapshot()
    {
        return new HostSnapshot(GetEntries()) { Statuses = CleaningFileWatcher.GetRecords() };
    }

    public void Reload()
    {
        CleaningFileWatcher.Start();
    }

    public void Release()
    {
        CleaningFileWatcher.Dispose();
    }

    public override void SetEntries(HostEntry[] value)
    {
        // The store's own lock keeps saving the entries and updating the cache sources together as
        // one step.
        lock (_guard)
        {
            base.SetEntries(value);
            CleaningFileWatcher.UpdateSources(GetEntries());
        }
    }

    private void OnAddressesChanged(IpAddressRange[] rules)
    {
        // The shared root lock keeps dropping, committing, saving the journal and starting sync as
        // one step.
        lock (Holder.SyncRoot)
        {
            NotificationHub.DropRecords(RecordHub.Instance.Records.Where(x => HasEntry(rules, x.Binding.Range)).ToArray(), false);
            RecordHub.Instance.Commit();

            if (ServiceSettings2.Instance.CurrentPage.KeepJournal)
                Journal.Instance.Save();

            if (ServiceSettings2.Instance.CurrentPage.AutoSync)
                PollingSyncService.Instance.Start2();
        }
    }
}
