/*
 * Wraps a dictionary for two-way lookup: by key it returns the stored value, by value it scans for
 * the first matching key, and either direction falls back to a fixed default instead of throwing.
 * The dictionary is kept by reference, so later changes by its owner show through.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class DefaultMap<T0, T1>
{
	public DefaultMap(Dictionary<T0, T1> entries, T0 defaultKey, T1 defaultValue)
	{
		this.entries = entries;
		this.defaultKey = defaultKey;
		this.defaultValue = defaultValue;
	}

	public T0[] Keys
	{
		get
		{
			// Returns a new array on each call, so callers can't alter the dictionary through it.
			return this.entries.Keys.ToArray<T0>();
		}
	}

	public T1[] Values
	{
		get
		{
			return this.entries.Values.ToArray<T1>();
		}
	}

	public T1 this[T0 _type]
	{
		get
		{
			return this.GetValue(_type);
		}
	}

	public virtual T1 GetValue(T0 key)
	{
		if (!this.entries.ContainsKey(key))
		{
			return this.defaultValue;
		}
		return this.entries[key];
	}

	public T0 this[T1 _t]
	{
		get
		{
			return this.GetKey(_t);
		}
	}

	public virtual T0 GetKey(T1 value)
	{
		// Linear scan; with duplicate values, the key returned depends on the dictionary's
		// enumeration order.
		foreach (KeyValuePair<T0, T1> keyValuePair in this.entries)
		{
			T1 t = keyValuePair.Value;
			if (t.Equals(value))
			{
				return keyValuePair.Key;
			}
		}
		return this.defaultKey;
	}

	protected readonly Dictionary<T0, T1> entries;

	protected readonly T0 defaultKey;

	protected readonly T1 defaultValue;
}
