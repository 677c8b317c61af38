/*
 * Gives an empty suffix for counts of one or less, zero and negatives included, and a resource
 * string for larger counts.
 */
using System.Collections.Generic;
using System.Linq;

public static class PluralHelper {
    public static string PluralSuffix(int count) {
        return count <= 1 ? "" : ResourceStringTable.GetString(25899);
    }
    public static string PluralSuffix(uint count) {
        return PluralSuffix((int)count);
    }
    public static string PluralSuffixOf(IEnumerable<object> items) {
        return PluralSuffix(items.Count());
    }
}
