/*
 * Caches one string per key for up to six hours and persists it in a SettingsStore slot as key,
 * value and UTC ticks. The constructor restores a stored value only if every field checks out.
 * CurrentValue returns the cached value while it is fresh; otherwise it runs a CacheRecord, and
 * stores the result when the record reports it stopped. HandleError marks the value stale after a
 * 404 or 410 protocol error.
 */
using System;
using System.Globalization;
using System.Net;

internal sealed class ExpiringStringCache
{
    private readonly SettingsStore store;
    private readonly int slot;
    private readonly Func<DateTime> clock;
    private string value;
    private readonly string key;
    private readonly ushort maxAgeHours = 6;
    private readonly object sync = new object();
    private DateTime fetchedAt = DateTime.MinValue;

    /// <summary>
    /// The cache is fresh only if the clock is not behind fetchedAt and less than six hours have
    /// passed. For example, fetched at 10:00, it is fresh at 15:59 and stale at 16:00. A clock
    /// moved back before 10:00 also makes it stale.
    /// </summary>
    private bool IsFresh => clock() >= fetchedAt && clock() - fetchedAt < TimeSpan.FromHours(maxAgeHours);

    private bool HasValue => !string.IsNullOrEmpty(value);

    public string Value => value;

    public ExpiringStringCache(string key, int slot, SettingsStore store = null, Func<DateTime> clock = null)
    {
        this.key = key;
        this.slot = slot;
        this.store = store ?? SettingsStore.Instance;
        this.clock = clock ?? (() => DateTime.UtcNow);
        Load();
    }

    private void Load()
    {
        string[] values = store.GetValues(slot);
        // Any rejected record leaves value null and fetchedAt at MinValue, so the first
        // CurrentValue read fetches again.
        if (values.Length != 3 || values[0] != key)
            return;

        long ticks;
        // NumberStyles.None rejects signs and whitespace, and the next check keeps the ticks
        // inside DateTime's range.
        if (!long.TryParse(values[2], NumberStyles.None, CultureInfo.InvariantCulture, out ticks))
            return;
        if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
            return;

        Uri uri;
        if (!Uri.TryCreate(values[1], UriKind.Absolute, out uri))
            return;
        // A stored value is only restored if it is an absolute http or https URI.
        if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp)
            return;

        value = values[1];
        fetchedAt = new DateTime(ticks, DateTimeKind.Utc);
    }

    public string CurrentValue
    {
        get
        {
            lock (sync)
            {
                if (IsFresh && HasValue)
                    return value;

                CacheRecord record = new CacheRecord(key);
                record.Run();
                // If the refresh did not stop, the old value is kept, stale or not; an exception
                // is thrown only when there is no value at all.
                if (record.IsStopped)
                {
                    value = record.i;
                    fetchedAt = clock();
                    store.SetValues(slot, new string[] { key, value, fetchedAt.Ticks.ToString(CultureInfo.InvariantCulture) });
                }

                if (!HasValue)
                    throw new Exception("The value is not available.");
                return value;
            }
        }
    }

    public void HandleError(Exception error)
    {
        WebException webError = error as WebException;
        if (webError == null || webError.Status != WebExceptionStatus.ProtocolError)
            return;

        HttpWebResponse response = webError.Response as HttpWebResponse;
        if (response == null || (response.StatusCode != HttpStatusCode.NotFound && response.StatusCode != HttpStatusCode.Gone))
            return;

        lock (sync)
        {
            // Resets freshness and clears the stored slot, but keeps value in memory, so a failed
            // refetch can still return the old string.
            fetchedAt = DateTime.MinValue;
            store.SetValues(slot, Array.Empty<string>());
        }
    }
}
