/*
 * Tracks incoming alerts against a set of rule entries, all under one lock, and turns matches into
 * pending events that callers drain with Flush. ReplaceRules swaps the rule set only when its
 * content changes, and a swap discards all per-rule state. Record counts hits in the first entry
 * whose f is 0 and, when evaluate is true, sends the alert down one of three paths chosen by each
 * rule's f: direct enqueue, per-subnet windows or per-key buckets. UpdateFromRules feeds the
 * subnet path for entries whose m is 1. Pending events are keyed by (rule.ark, alert.ala) and are
 * removed only by Flush or ReplaceRules.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class RuleCache
{
	private readonly object sync = new object();

	/// <summary>
	/// Once a key is present, later enqueues for it are ignored until Flush or ReplaceRules clears
	/// the dictionary.
	/// </summary>
	private readonly Dictionary<(string PluginName, IpAddressRange AttackerIdentity), PendingEvent> pending = new Dictionary<(string PluginName, IpAddressRange AttackerIdentity), PendingEvent>();

	private RuleEntry[] rules = Array.Empty<RuleEntry>();

	/// <summary>
	/// Counts TimedHit objects held across all buckets of all rules; it rises on add and falls on
	/// prune and bucket flush, and TrackBucket stops admitting new hits at 65536.
	/// </summary>
	private int trackedCount;

	public bool ReplaceRules(CacheManifest manifest)
	{
		// Validation runs before the lock, so an invalid manifest throws without touching any
		// state.
		manifest.ThrowIfInvalid();
		lock (sync)
		{
			CacheEntry2[] array = manifest.Entries.Where((CacheEntry2 entry) => entry.e).ToArray();
			CacheManifest current = new CacheManifest();
			current.Entries = (from rule in rules
				select rule.Rule).ToArray();
			CacheManifest incoming = new CacheManifest
			{
				Entries = array
			};
			// An identical reload returns false here, so accumulated hits, windows, buckets and
			// pending events survive it.
			if (current.ToJson() == incoming.ToJson())
			{
				return false;
			}
			// New RuleEntry objects start empty, which is why pending and trackedCount are reset
			// with them.
			rules = (from entry in array
				select new RuleEntry(entry.b())).ToArray();
			pending.Clear();
			trackedCount = 0;
			return true;
		}
	}

	public bool Contains(Alert alert)
	{
		lock (sync)
		{
			return FindRule(alert) != null;
		}
	}

	/// <summary>
	/// Returns the first entry in array order with f equal to 0 for which a(alert) is true; callers
	/// must already hold sync.
	/// </summary>
	private RuleEntry FindRule(Alert alert)
	{
		return rules.FirstOrDefault((RuleEntry entry) => entry.Rule.f == 0 && entry.Rule.a(alert));
	}

	public bool Record(Alert alert, DateTime now, bool evaluate)
	{
		lock (sync)
		{
			RuleEntry match = FindRule(alert);
			if (match != null)
			{
				int i = match.Rule.i;
				// The window has a fixed start because FirstSeen is readonly: with i = 10 and a
				// first hit at 12:00, an alert at 12:10 starts a new window with Count 1.
				if (!match.Hits.TryGetValue(alert.ala, out var value) || now - value.FirstSeen >= TimeSpan.FromMinutes(i))
				{
					value = new HitWindow(alert, now);
					match.Hits[alert.ala] = value;
				}
				value.Request = alert;
				// Saturates instead of overflowing when one address keeps hitting within a window.
				if (value.Count < int.MaxValue)
				{
					value.Count++;
				}
			}
			// With evaluate false, only the counting above happens and the f-based paths are
			// skipped.
			if (!evaluate)
			{
				return match != null;
			}
			RuleEntry[] array = rules;
			foreach (RuleEntry entry in array)
			{
				CacheEntry2 rule = entry.Rule;
				if (!rule.a(alert))
				{
					continue;
				}
				// Tags uses the comparer chosen by rule.l, so the j lookup is case-insensitive
				// when l is true.
				if (rule.f == 1 && alert.l && entry.Tags.Contains(alert.j))
				{
					Enqueue(alert, rule, now);
				}
				if (rule.f == 2 && rule.m == 0)
				{
					TrackSubnet(entry, alert, now);
				}
				if (rule.f == 3)
				{
					TrackBucket(entry, alert, now);
				}
			}
			return match != null;
		}
	}

	public bool Remove(Alert alert)
	{
		lock (sync)
		{
			RuleEntry match = FindRule(alert);
			return match != null && match.Hits.Remove(alert.ala);
		}
	}

	public void UpdateFromRules(CacheEntry[] entries, DateTime now)
	{
		lock (sync)
		{
			CacheEntry[] array = entries;
			for (int i = 0; i < array.Length; i++)
			{
				CacheEntry item = array[i];
				// Only items whose aqq.k is true and whose address is a single address reach the
				// subnet tracker.
				if (!item.aqq.k || item.aqq.ala.IsRange)
				{
					continue;
				}
				foreach (RuleEntry entry in rules.Where((RuleEntry rule) => rule.Rule.f == 2 && rule.Rule.m == 1 && rule.Rule.a(item.aqq)))
				{
					TrackSubnet(entry, item.aqq, now);
				}
			}
		}
	}

	private void TrackSubnet(RuleEntry entry, Alert alert, DateTime now)
	{
		if (alert.ala.IsIPv6 || alert.ala.IsRange)
		{
			return;
		}
		uint num = uint.MaxValue << 32 - entry.Rule.p;
		ClientInfo start = alert.ala.Start;
		IpAddressRange key = new IpAddressRange((uint)start.dx_ & num, (uint)start.dx_ & num | ~num);
		if (!entry.Windows.TryGetValue(key, out var value))
		{
			value = new Dictionary<IpAddressRange, DateTime>();
			entry.Windows.Add(key, value);
		}
		value[alert.ala] = now;
		// Pruning is deferred until the threshold is reached, then the count is checked again
		// against live entries only.
		if (value.Count >= entry.Rule.n)
		{
			PruneExpired(value, entry.Rule.o, now);
			if (value.Count >= entry.Rule.n)
			{
				// The emitted alert carries the whole subnet range as ala, so deduplication in
				// Enqueue is per subnet; removing the window restarts counting from zero.
				Enqueue(new Alert
				{
					ala = key,
					i = alert.i,
					j = alert.j,
					ald = alert.ald,
					g = LabelKind.a,
					h = now
				}, entry.Rule, now);
				entry.Windows.Remove(key);
			}
		}
	}

	private void TrackBucket(RuleEntry entry, Alert alert, DateTime now)
	{
		// Guards reject alerts with k or l false, blank or overlong j, overlong ald, or a range
		// address.
		if (!alert.k || !alert.l || string.IsNullOrWhiteSpace(alert.j) || alert.j.Length > 256 || (alert.ald?.Length ?? 0) > 255 || alert.ala.IsRange)
		{
			return;
		}
		CacheEntry2 rule = entry.Rule;
		(string, string, string) key = (alert.i.ToUpperInvariant(), (alert.ald ?? string.Empty).ToUpperInvariant(), rule.l ? alert.j.ToUpperInvariant() : alert.j);
		if (!entry.Buckets.TryGetValue(key, out var value))
		{
			RuleEntry[] array = rules;
			// A new bucket is refused once all rules together hold 10000 buckets or trackedCount
			// reaches 65536; the alert is then dropped.
			if (array.Sum((RuleEntry other) => other.Buckets.Count) >= 10000 || trackedCount >= 65536)
			{
				return;
			}
			value = new RuleBucket();
			entry.Buckets.Add(key, value);
		}
		DateTime? lastFlush = value.LastFlush;
		// During the follow-up window each alert is enqueued at once and moves LastFlush forward:
		// with o = 5, a flush at 12:00 and an alert at 12:04 extend the window to 12:09.
		if (lastFlush.HasValue)
		{
			DateTime valueOrDefault = lastFlush.GetValueOrDefault();
			if (now - valueOrDefault < TimeSpan.FromMinutes(rule.o))
			{
				value.LastFlush = new DateTime?(now);
				Enqueue(alert, rule, now);
				return;
			}
		}
		value.LastFlush = null;
		PruneHits(value, rule.o, now);
		if (value.Hits.TryGetValue(alert.ala, out var hit))
		{
			hit.Request = alert;
			hit.Seen = now;
		}
		else
		{
			if (trackedCount >= 65536)
			{
				return;
			}
			value.Hits.Add(alert.ala, new TimedHit(alert, now));
			trackedCount++;
		}
		// A flush happens when the bucket holds n distinct addresses; all stored requests are
		// enqueued and the bucket enters its follow-up window.
		if (value.Hits.Count < rule.n)
		{
			return;
		}
		foreach (TimedHit timedHit in value.Hits.Values)
		{
			Enqueue(timedHit.Request, rule, now);
		}
		trackedCount -= value.Hits.Count;
		value.Hits.Clear();
		value.LastFlush = new DateTime?(now);
	}

	private void PruneHits(RuleBucket bucket, int minutes, DateTime now)
	{
		// Expired pairs are copied to an array first because the dictionary cannot be modified
		// while it is being enumerated.
		KeyValuePair<IpAddressRange, TimedHit>[] array = bucket.Hits.Where<KeyValuePair<IpAddressRange, TimedHit>>(new Func<KeyValuePair<IpAddressRange, TimedHit>, bool>((pair) => now - pair.Value.Seen >= TimeSpan.FromMinutes(minutes))).ToArray();
		for (int i = 0; i < array.Length; i++)
		{
			KeyValuePair<IpAddressRange, TimedHit> keyValuePair = array[i];
			trackedCount--;
			bucket.Hits.Remove(keyValuePair.Key);
		}
	}

	private void Enqueue(Alert alert, CacheEntry2 rule, DateTime now)
	{
		// The first event for a key keeps its expiry of now plus rule.j hours; callers hold sync.
		var key = (rule.ark, alert.ala);
		if (!pending.ContainsKey(key))
		{
			pending.Add(key, new PendingEvent(alert, rule, now.AddHours(rule.j)));
		}
	}

	/// <summary>
	/// Promotes hit windows that reach rule.h, expires stale windows, prunes subnet windows and
	/// buckets, then returns and clears all pending events.
	/// </summary>
	public PendingEvent[] Flush(DateTime now)
	{
		lock (sync)
		{
			RuleEntry[] array = rules;
			for (int i = 0; i < array.Length; i++)
			{
				RuleEntry entry = array[i];
				// Snapshots are taken so entries can be removed inside the loops.
				KeyValuePair<IpAddressRange, HitWindow>[] array2 = entry.Hits.ToArray();
				CacheEntry2 rule = entry.Rule;
				for (int j = 0; j < array2.Length; j++)
				{
					KeyValuePair<IpAddressRange, HitWindow> keyValuePair = array2[j];
					if (keyValuePair.Value.Count >= rule.h)
					{
						Enqueue(keyValuePair.Value.Request, rule, now);
						entry.Hits.Remove(keyValuePair.Key);
					}
					else if (now - keyValuePair.Value.FirstSeen >= TimeSpan.FromMinutes(rule.i))
					{
						entry.Hits.Remove(keyValuePair.Key);
					}
				}
				KeyValuePair<IpAddressRange, Dictionary<IpAddressRange, DateTime>>[] array3 = entry.Windows.ToArray();
				for (int j = 0; j < array3.Length; j++)
				{
					KeyValuePair<IpAddressRange, Dictionary<IpAddressRange, DateTime>> keyValuePair2 = array3[j];
					PruneExpired(keyValuePair2.Value, rule.o, now);
					if (keyValuePair2.Value.Count == 0)
					{
						entry.Windows.Remove(keyValuePair2.Key);
					}
				}
				KeyValuePair<(string, string, string), RuleBucket>[] array4 = entry.Buckets.ToArray();
				for (int j = 0; j < array4.Length; j++)
				{
					KeyValuePair<(string, string, string), RuleBucket> keyValuePair3 = array4[j];
					RuleBucket bucket = keyValuePair3.Value;
					PruneHits(bucket, rule.o, now);
					// A bucket is removed only when it is empty and not inside its follow-up
					// window, so an active window keeps its LastFlush.
					if (!bucket.LastFlush.HasValue || !(now - bucket.LastFlush.GetValueOrDefault() < TimeSpan.FromMinutes(rule.o)))
					{
						if (bucket.Hits.Count == 0)
						{
							entry.Buckets.Remove(keyValuePair3.Key);
						}
					}
				}
			}
			PendingEvent[] result = pending.Values.ToArray();
			pending.Clear();
			return result;
		}
	}

	/// <summary>
	/// Removes every address last seen at least the given number of minutes before now.
	/// </summary>
	private static void PruneExpired(Dictionary<IpAddressRange, DateTime> seen, int minutes, DateTime now)
	{
		foreach (KeyValuePair<IpAddressRange, DateTime> item in (from pair in seen
			where now - pair.Value >= TimeSpan.FromMinutes(minutes)
			select pair).ToArray())
		{
			seen.Remove(item.Key);
		}
	}

	private sealed class HitWindow
	{
		/// <summary>
		/// Replaced by each new alert, so Flush enqueues the most recent request in the window.
		/// </summary>
		public Alert Request;

		public readonly DateTime FirstSeen;

		public int Count;

		public HitWindow(Alert request, DateTime firstSeen)
		{
			Request = request;
			FirstSeen = firstSeen;
		}
	}

	private sealed class TimedHit
	{
		public Alert Request;

		public DateTime Seen;

		public TimedHit(Alert request, DateTime seen)
		{
			Request = request;
			Seen = seen;
		}
	}

	private sealed class RuleBucket
	{
		/// <summary>
		/// A non-null value marks the follow-up window during which alerts bypass counting.
		/// </summary>
		public DateTime? LastFlush;

		public readonly Dictionary<IpAddressRange, TimedHit> Hits = new Dictionary<IpAddressRange, TimedHit>();
	}

	private sealed class RuleEntry
	{
		public readonly CacheEntry2 Rule;

		public readonly HashSet<string> Tags;

		public readonly Dictionary<IpAddressRange, HitWindow> Hits = new Dictionary<IpAddressRange, HitWindow>();

		public readonly Dictionary<IpAddressRange, Dictionary<IpAddressRange, DateTime>> Windows = new Dictionary<IpAddressRange, Dictionary<IpAddressRange, DateTime>>();

		public readonly Dictionary<(string, string, string), RuleBucket> Buckets = new Dictionary<(string, string, string), RuleBucket>();

		public RuleEntry(CacheEntry2 rule)
		{
			Rule = rule;
			// A null k yields an empty set, so the f = 1 path never enqueues for that rule.
			Tags = new HashSet<string>(rule.k ?? Array.Empty<string>(), rule.l ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
		}
	}
}
