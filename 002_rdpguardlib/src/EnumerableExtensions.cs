/*
 * Helpers for running an action per item, cutting a sequence into fixed-size chunks, and testing
 * arrays for null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
            action(item);
    }

    public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int batchSize)
    {
        // Ceiling division: 10 items in batches of 3 gives 4 batches, the last holding 1 item;
        // batchSize 0 throws once enumeration starts.
        var batchCount = source.Count() / batchSize;
        if (source.Count() % batchSize > 0)
            batchCount++;

        for (var index = 0; index < batchCount; index++)
            yield return source.Skip(index * batchSize).Take(batchSize);
    }

    public static bool IsNullOrEmpty(this Array array)
    {
        return array == null || array.Length == 0;
    }
}
