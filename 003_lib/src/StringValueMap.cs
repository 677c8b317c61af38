/*
 * A key-to-string map that can throw instead of returning defaults and can match values
 * case-insensitively when looking up keys. Both switches are public fields read on each call, so
 * they can be changed after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class StringValueMap<T0> : DefaultMap<T0, string>
{
	public StringValueMap(Dictionary<T0, string> entries, T0 defaultKey, string defaultValue) : base(entries, defaultKey, defaultValue)
	{
	}

	public bool ThrowOnMissing;

	public bool CaseInsensitive;

	public string JoinedValues
	{
		get
		{
			string text = ResourceStrings.Lookup(61093);
			Dictionary<T0, string>.ValueCollection values = this.entries.Values;
			// Values are lowered with the current culture and joined by a resource-table
			// separator.
			return string.Join(text, values.Select((string value) => value.ToLower()));
		}
	}

	public override string GetValue(T0 key)
	{
		if (!this.entries.ContainsKey(key) && this.ThrowOnMissing)
		{
			throw new Exception(string.Format(ResourceStrings.Lookup(61088), key));
		}
		return base.GetValue(key);
	}

	public override T0 GetKey(string value)
	{
		// Without CaseInsensitive, the base exact-match scan runs, and a miss returns the default
		// key even when ThrowOnMissing is set.
		if (!this.CaseInsensitive)
		{
			return base.GetKey(value);
		}
		foreach (KeyValuePair<T0, string> keyValuePair in this.entries)
		{
			if (keyValuePair.Value.Equals(value, StringComparison.InvariantCultureIgnoreCase))
			{
				return keyValuePair.Key;
			}
		}
		if (this.ThrowOnMissing)
		{
			throw new Exception(ResourceStrings.Lookup(61175) + value);
		}
		return this.defaultKey;
	}
}
