/*
 * Keeps Alert objects keyed by the IpAddressRange in their ala member and counts how often the
 * same key is added. Adding a key that is already stored raises its hit count and keeps the first
 * Alert. FrequentItems and StaleItems return array snapshots filtered by MinHitCount and by
 * MaxAgeHours. Every read or change of the list happens under a lock on the list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ItemCache
{
	public ItemCache(double maxAgeHours, int minHitCount)
	{
		this.MaxAgeHours = maxAgeHours;
		this.MinHitCount = minHitCount;
	}

	internal Alert[] FrequentItems
	{
		get
		{
			return this.Filter((CacheItem item) => item.Hits >= this.MinHitCount);
		}
	}

	internal Alert[] StaleItems
	{
		get
		{
			// Age is DateTime.Now minus the stored alert's h value. With MaxAgeHours 24, an entry
			// 30 hours old is returned and one 10 hours old is not.
			return this.Filter((CacheItem item) => (DateTime.Now - item.Item.h).TotalHours >= this.MaxAgeHours);
		}
	}

	internal void Add(Alert alert)
	{
		// For a duplicate key, only the counter changes; the new alert object is dropped.
		CacheItem item = this.FindEntry(alert.ala);
		if (item != null)
		{
			item.Hits++;
			return;
		}

		lock (this.items)
		{
			this.items.Add(new CacheItem(alert));
		}
	}

	internal void Clear()
	{
		lock (this.items)
		{
			this.items.Clear();
		}
	}

	internal bool Remove(Alert alert)
	{
		CacheItem item = this.FindEntry(alert.ala);
		if (item == null)
		{
			return false;
		}

		bool result;
		lock (this.items)
		{
			result = this.items.Remove(item);
		}
		return result;
	}

	private CacheItem FindEntry(IpAddressRange key)
	{
		CacheItem result;
		lock (this.items)
		{
			result = this.items.Find((CacheItem x) => x.Item.ala == key);
		}
		return result;
	}

	private Alert[] Filter(Predicate<CacheItem> predicate)
	{
		Alert[] result;
		lock (this.items)
		{
			// ToArray copies the matches while the lock is held, so callers can loop over the
			// result without the lock.
			result = (from x in this.items
			where predicate(x)
			select x.Item).ToArray<Alert>();
		}
		return result;
	}

	private readonly List<CacheItem> items = new List<CacheItem>();

	public double MaxAgeHours;

	public int MinHitCount;

	private class CacheItem
	{
		internal CacheItem(Alert item)
		{
			this.Item = item;
		}

		internal Alert Item { get; private set; }

		internal ushort Hits
		{
			get
			{
				return this.hits;
			}
			set
			{
				this.hits = value;
			}
		}

		/// <summary>
		/// Starts at 1 so the first Add counts as one hit; the counter is a ushort.
		/// </summary>
		private ushort hits = 1;
	}
}
