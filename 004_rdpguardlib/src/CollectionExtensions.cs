/*
 * Extension helpers that run an action per item, cut a sequence into fixed-size chunks, test
 * arrays for null or empty, and format a URI host with its port.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class CollectionExtensions {
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) {
        using (var enumerator = source.GetEnumerator()) {
            while (enumerator.MoveNext()) {
                T item = enumerator.Current;
                action(item);
            }
        }
    }
    public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size) {
        // The batch count rounds up: 10 items with size 3 give 3 + 1 = 4 batches of 3, 3, 3 and 1.
        // A size of 0 throws DivideByZeroException once iteration starts.
        foreach (var i in Enumerable.Range(0, (Enumerable.Count(source) / size) + (Enumerable.Count(source) % size > 0 ? 1 : 0))) {
            // Each batch is a lazy Skip/Take, so reading it enumerates source again from the
            // start.
            yield return Enumerable.Take(Enumerable.Skip(source, (i) * size), size);
        }
    }
    public static bool IsNullOrEmpty(this Array array) {
        return null == array || 0 == array.Length;
    }
    public static string HostWithPort(this Uri uri) {
        // The port is added only when it is not the scheme's default, joined to the host by a
        // resource string.
        return !uri.IsDefaultPort ? uri.Host + ResourceStringTable.GetString(25897) + uri.Port.ToString() : uri.Host;
    }
}
