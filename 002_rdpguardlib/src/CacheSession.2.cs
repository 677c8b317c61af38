/*
 * Builds a session's activation snapshot once, in the constructor. It reads the current document
 * and picks a mode. In bypass mode it uses the machine code and a key resolved from the document
 * text; otherwise it uses the document's version and its stored key. It fills an ActivationInfo
 * from these. It then hashes the identifying fields into a state key and takes a generation token
 * from that mode's PageCacheStore. A changed state key makes the store reset, so the token moves
 * whenever any hashed field changes.
 */
using System;
using System.Globalization;
using System.Threading;

internal sealed partial class CacheSession
{
    private static readonly object syncRoot;

    private static string lastKey;

    private static long lastTicks;

    private static int generation;

    private readonly int generationSnapshot;

    private readonly string name;

    private readonly string version;

    private readonly PageCacheStore store;

    private readonly string stateKey;

    private long stateToken;

    private readonly ActivationInfo snapshot;

    private static EventHandler changed;

    public CacheSession(bool force = false, bool useDefault = false)
    {
        // Captures the static generation counter as it stands at construction.
        generationSnapshot = Volatile.Read(ref generation);
        Document document = Dispatch.GetCurrentContext();
        bool bypass = useDefault || ShouldBypass(document);
        string machine = bypass ? LicenseApi.MachineCode : document.version;
        LicenseKey key = bypass ? EntryResolver.d(document.Text) : ReadLicenseKey(document);
        name = document.name;
        version = document.version;

        ActivationInfo info = new ActivationInfo
        {
            Key = machine,
            Title = document.Text,
            Path = mq.i(machine),
            Tags = mq.j(machine),
            Length = 5250987707633720600L,
            Category = LicenseApi.GetHostId()
        };
        // A missing key leaves Owner empty and CreatedAt at DateTime.MinValue rather than null.
        info.Owner = (key != null ? key.Algorithm : null) ?? string.Empty;
        info.CreatedAt = key != null ? key.IssuedAt : DateTime.MinValue;
        // Marked when forced, when renewal is due, or when bypassing and no key can be resolved
        // from the document text.
        info.IsCompressed = force
            || IsRenewalDue(key)
            || (bypass && EntryResolver.d(document.Text) == null);
        snapshot = info;

        // Bypass mode selects the secondary store (slot 7); the normal mode selects the primary
        // (slot 6).
        store = PageCacheStore.Get(bypass);
        stateKey = Encoder.b(string.Join(StringTable.bj(59163), new string[]
        {
            name,
            Snapshot.Title,
            version,
            machine,
            Snapshot.Length.ToString(CultureInfo.InvariantCulture),
            Snapshot.Path,
            string.Join(StringTable.bj(59146), Snapshot.Tags)
        }));
        // GetTicks resets the store and bumps its generation if this key differs from the last one
        // it saw.
        stateToken = store.GetTicks(stateKey);

        // With bypass, no key and an active lockout level, Flush runs at once.
        if (bypass && key == null && store.IsLocked)
            Flush();
    }
}
