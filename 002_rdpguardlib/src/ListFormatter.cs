/*
 * Converts arrays of T0 to separated text and back; callers supply the per-token parser and an
 * acceptance filter as delegates.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed class ListFormatter<T0>
{
	public delegate bool TryParser(string text, out T0 result);

	public delegate bool ItemFilter(T0 item);

	public string Join(T0[] items)
	{
		return string.Join<T0>(StringTable.bj(54115), items);
	}

	/// <summary>
	/// One item uses the single-item format with the single label; any other count, including zero,
	/// gives prefix, separator and the joined list.
	/// </summary>
	public string FormatList(T0[] items, string single, string prefix)
	{
		if (items.Length == 1)
		{
			return string.Format(StringTable.bj(54122), single, items[0]);
		}
		return prefix + StringTable.bj(57097) + Join(items);
	}

	/// <summary>
	/// Tokens that parse and pass the filter are kept once, in first-seen order: tokens 3, 3, x, 5
	/// give [3, 5]. If none survive, fallback is returned, or an empty array when fallback is null.
	/// </summary>
	public T0[] ParseList(string text, T0[] fallback, TryParser parser, ItemFilter filter)
	{
		var list = new List<T0>();
		var array = (!string.IsNullOrEmpty(text)) ? StringExtensions.SplitCommaOrSpace(text) : new string[0];
		for (var num = 0; num < array.Length; num++)
		{
			if (parser(array[num], out var result) && filter(result) && !list.Contains(result))
			{
				list.Add(result);
			}
		}
		if (!list.Any())
		{
			return fallback ?? new T0[0];
		}
		return list.ToArray();
	}
}
