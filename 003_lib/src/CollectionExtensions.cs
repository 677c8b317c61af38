/*
 * Adds two small helpers: eager iteration with a callback over any sequence, and a null-or-empty
 * test for arrays.
 */
using System;
using System.Collections.Generic;

internal static class CollectionExtensions
{
	public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
	{
		// The using block disposes the enumerator even if the action throws.
		using (IEnumerator<T> enumerator = items.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				T arg = enumerator.Current;
				action(arg);
			}
		}
	}

	public static bool IsNullOrEmpty(this Array array)
	{
		return array == null || array.Length == 0;
	}
}
