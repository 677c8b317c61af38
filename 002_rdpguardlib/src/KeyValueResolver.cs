/*
 * Turns event text into a key: a leading "TS=" is dropped, then a UserName= entry wins over a
 * Domain= entry, otherwise the text is returned.
 */
using System;
// ReSharper disable StringLiteralTypo

internal sealed class KeyValueResolver : EventFilter
{
	protected override string Resolve(string value)
	{
		var text = value.StartsWith("TS=") ? value.Substring("TS=".Length) : value;

		if (KeyValueResolver.TryFormat(text, "UserName=", out var user))
			return user;
		
		if (KeyValueResolver.TryFormat(text, "Domain=", out var domain))
			return domain;

		return text;
	}

	public KeyValueResolver(string lib) : base(lib) {}
	
	private static bool TryFormat(string text, string key, out string result)
	{
		result = null;
		if (text.Contains(key))
		{
			if (StringExtensions.TrySplitPair(text, key, out var pair))
			{
				if (ushort.TryParse(pair.Key, out var number))
				{
					// The parsed number is decremented before formatting: a key part "5" with
					// value "bob" under "UserName=" gives "4.UserName=.bob".
					result = $"{--number}.{key}.{pair.Value}";
				}
			}
		}

		// Text without the key, an unsplittable pair or a key part that is not a ushort all give
		// false.
		return !string.IsNullOrEmpty(result);
	}
}
