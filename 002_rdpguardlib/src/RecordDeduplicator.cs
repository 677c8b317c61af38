/*
 * Keeps a set of record numbers for lookup and a queue of the same numbers in arrival order. Both
 * are guarded by one lock taken on the set.
 */
using System;
using System.Collections.Generic;

/// <summary>Remembers the numbers of the most recent records. This class is thread-safe.</summary>
internal sealed class RecordDeduplicator
{
	public RecordDeduplicator()
	{
	}

	public void RememberRecord(EventRecordInfo record)
	{
		lock (this.rememberedNumbers)
		{
			if (this.rememberedNumbers.Add(record.RecordNumber))
			{
				this.order.Enqueue(record.RecordNumber);
				// Once more than 100000 numbers are held, the oldest are removed from the set. A
				// duplicate is logged instead and is not queued a second time.
				while (this.order.Count > 100000)
				{
					this.rememberedNumbers.Remove(this.order.Dequeue());
				}
				return;
			}
			Logger.Error(String.Format(StringTable.Get(17), record.RecordNumber));
		}
	}

	public Boolean IsRemembered(EventRecordInfo record)
	{
		lock (this.rememberedNumbers)
		{
			return this.rememberedNumbers.Contains(record.RecordNumber);
		}
	}

	private readonly HashSet<Int64> rememberedNumbers = new HashSet<Int64>();
	private readonly Queue<Int64> order = new Queue<Int64>();
}
