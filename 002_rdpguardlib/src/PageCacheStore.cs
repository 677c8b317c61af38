/*
 * Tracks an escalating lockout after repeated failures for one key and persists that state in a
 * SettingsStore slot so it survives restarts. Two lazy singletons share the settings store, in
 * slots 6 and 7. Slot 7 uses a shorter schedule, capped at five minutes, and logs its changes.
 * Callers take a generation token from GetTicks and pass it to IsStale and RegisterFailure. Reset
 * bumps the generation, so tokens issued before it are ignored. Expiry runs on the monotonic
 * Stopwatch clock; wall-clock time is used only for persisted and reported times.
 */
using System;
using System.Diagnostics;
using System.Globalization;

internal sealed class PageCacheStore
{
    private static readonly Lazy<PageCacheStore> _primary = new Lazy<PageCacheStore>(() => new PageCacheStore(SettingsStore.Instance, 6));

    private static readonly Lazy<PageCacheStore> _secondary = new Lazy<PageCacheStore>(() => new PageCacheStore(SettingsStore.Instance, 7));

    /// <summary>
    /// Base lockout minutes for levels 1–4; level 5 means the one-day forced lock.
    /// </summary>
    private static readonly int[] _schedule = { 5, 15, 60, 360 };

    /// <summary>
    /// Slot 7 minutes per level; the last entry also sets the five-minute cap.
    /// </summary>
    private static readonly int[] _shortSchedule = { 1, 2, 5, 5 };

    private static readonly TimeSpan _maxShortInterval = TimeSpan.FromMinutes(_shortSchedule[_shortSchedule.Length - 1]);

    private static readonly TimeSpan _forcedInterval = TimeSpan.FromDays(1);

    private readonly SettingsStore _settings;

    private readonly int _slot;

    private readonly Func<DateTime> _clock;

    private readonly Func<long> _timestamp;

    private readonly Func<double> _random;

    private readonly object _sync = new object();

    private string _key = string.Empty;

    private int _level;

    private long _lockedUntil;

    private long _generation;

    public PageCacheStore(SettingsStore settings, int slot, Func<DateTime> clock = null, Func<long> timestamp = null, Func<double> random = null)
    {
        _settings = settings;
        _slot = slot;
        _clock = clock ?? (() => DateTime.UtcNow);
        _timestamp = timestamp ?? (() => Stopwatch.GetTimestamp());
        // Seeded from a fresh GUID hash so instances don't share a random sequence.
        _random = random ?? new Random(Guid.NewGuid().GetHashCode()).NextDouble;
        Load();
    }

    public static PageCacheStore Get(bool integrity)
    {
        return integrity ? _secondary.Value : _primary.Value;
    }

    public DateTime? LockedUntil
    {
        get
        {
            lock (_sync)
            {
                // Remaining Stopwatch ticks; dividing by Frequency turns them into seconds for the
                // wall-clock result.
                long remaining = _lockedUntil - _timestamp();
                if (remaining <= 0)
                    return null;

                return _clock().AddSeconds(remaining / (double)Stopwatch.Frequency);
            }
        }
    }

    public bool IsLocked
    {
        get
        {
            lock (_sync)
                return _level > 0;
        }
    }

    public long GetTicks(string key)
    {
        lock (_sync)
        {
            // A new key clears the lock and level, wipes the persisted state and bumps the
            // generation.
            if (_key != key)
            {
                Reset();
                _key = key;
            }

            return _generation;
        }
    }

    public bool IsStale(long generation)
    {
        lock (_sync)
            return generation != _generation || _timestamp() < _lockedUntil;
    }

    public void RegisterFailure(long generation, bool force = false)
    {
        lock (_sync)
        {
            // Tokens from before the last Reset are ignored.
            if (generation != _generation)
                return;

            // While locked, only a forced failure escalates, and not once the level is already
            // past the schedule (5 > 4).
            if (_timestamp() < _lockedUntil && (!force || _level > _schedule.Length))
                return;

            // Non-forced failures climb one step and stop at 4, for example 2 becomes 3; a forced
            // failure jumps straight to 5.
            _level = force ? _schedule.Length + 1 : Math.Min(_level + 1, _schedule.Length);

            int[] schedule = _slot == 7 ? _shortSchedule : _schedule;
            // Jittered by ±20%. On slot 6 at level 3, 60 minutes becomes 48–72; on slot 7 it
            // becomes 4–6 minutes, then is capped at 5.
            TimeSpan interval = force
                ? _forcedInterval
                : TimeSpan.FromMinutes(schedule[_level - 1] * (0.8 + 0.4 * _random()));

            if (!force && _slot == 7 && interval > _maxShortInterval)
                interval = _maxShortInterval;

            DateTime now = _clock();

            _lockedUntil = _timestamp() + (long)(interval.TotalSeconds * Stopwatch.Frequency);

            // Persisted as key, level, start ticks and expiry ticks, the four-field format that
            // Load validates.
            _settings.SetValues(
                _slot,
                new string[]
                {
                    _key,
                    _level.ToString(CultureInfo.InvariantCulture),
                    now.Ticks.ToString(CultureInfo.InvariantCulture),
                    now.Add(interval).Ticks.ToString(CultureInfo.InvariantCulture)
                }
            );

            if (_slot == 7)
                Logger.j(
                    (force ? StringTable.bj(59632) : StringTable.bj(59582))
                    + string.Format(StringTable.bj(59659), now.Add(interval))
                );
        }
    }

    /// <summary>
    /// On a key match this resets and returns the new generation; otherwise it returns the fallback
    /// without touching any state.
    /// </summary>
    public long GetOrDefault(string key, long fallback)
    {
        lock (_sync)
        {
            if (key != _key)
                return fallback;

            Reset();
            return _generation;
        }
    }

    public void Reset()
    {
        lock (_sync)
        {
            // The generation always bumps and the lock clears; settings are rewritten only if a
            // level was active.
            _generation++;
            _lockedUntil = 0L;

            if (_level == 0)
                return;

            _level = 0;
            _settings.SetValues(_slot, Array.Empty<string>());
        }
    }

    private void Load()
    {
        string[] state = _settings.GetValues(_slot);

        int level;
        long last;
        long next;
        // Any invalid field leaves the defaults in place: an empty key, level 0 and no lock.
        if (state.Length == 4
            && !string.IsNullOrEmpty(state[0])
            && int.TryParse(state[1], NumberStyles.None, CultureInfo.InvariantCulture, out level)
            && level >= 1 && level <= _schedule.Length + 1
            && long.TryParse(state[2], NumberStyles.None, CultureInfo.InvariantCulture, out last)
            && long.TryParse(state[3], NumberStyles.None, CultureInfo.InvariantCulture, out next)
            && last >= DateTime.MinValue.Ticks && next <= DateTime.MaxValue.Ticks
            && next > last && (next - last) <= _forcedInterval.Ticks)
        {
            _key = state[0];
        }
        else
        {
            return;
        }

        _level = level;

        DateTime current = _clock();
        // Measured from the later of the stored start or now. If last is 10 minutes ago and next
        // is 20 minutes ahead, 20 minutes remain. If the clock moved back before last, the full
        // stored interval remains.
        long remaining = Math.Max(0L, next - Math.Max(last, current.Ticks));

        // Non-forced slot 7 locks loaded with more than five minutes left are trimmed to five and
        // saved back.
        if (_slot == 7 && _level <= _schedule.Length && remaining > _maxShortInterval.Ticks)
        {
            remaining = _maxShortInterval.Ticks;

            _settings.SetValues(
                _slot,
                new string[]
                {
                    _key,
                    _level.ToString(CultureInfo.InvariantCulture),
                    current.Ticks.ToString(CultureInfo.InvariantCulture),
                    current.AddTicks(remaining).Ticks.ToString(CultureInfo.InvariantCulture)
                }
            );
        }

        // Converts the remaining wall-clock span into a deadline on the monotonic Stopwatch clock.
        _lockedUntil = _timestamp() + (long)(TimeSpan.FromTicks(remaining).TotalSeconds * Stopwatch.Frequency);

        if (_slot == 7 && remaining > 0)
            Logger.i(StringTable.bj(59355) + string.Format(StringTable.bj(60025), current.AddTicks(remaining)));
    }
}
