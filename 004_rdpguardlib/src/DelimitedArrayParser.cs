/*
 * Generic helper that joins arrays into a delimited string and parses such strings back into
 * arrays of distinct values. The parse and validity rules are supplied as delegates by the typed
 * wrappers IntArrayCodec and UShortArrayCodec.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

public class DelimitedArrayParser<T>
{
    public delegate bool TryParser(string text, out T value);

    public delegate bool ItemFilter(T item);

    public string Join(T[] valuesArray)
    {
        return string.Join(ex.GetString(28537), valuesArray);
    }

    public string FormatList(T[] valuesArray, string variableName, string valuesArrayName)
    {
        // A single element is formatted together with variableName. Longer arrays are written as
        // valuesArrayName followed by the joined list.
        return valuesArray.Length <= 1
            ? string.Format(ex.GetString(28540), variableName, valuesArray[0])
            : valuesArrayName + ex.GetString(28516) + Join(valuesArray);
    }

    public T[] ParseDistinct(string stringInstances, T[] defaultValueArray, TryParser TryParse,
        ItemFilter IsItemValid)
    {
        List<T> newInstancesList = new List<T>();

        if (!string.IsNullOrEmpty(stringInstances))
        {
            // Splitting uses StringExtensions.SplitCommaOrSpace.
            var instanceArray = StringExtensions.SplitCommaOrSpace(stringInstances);
            var i = 0;

            while (i < instanceArray.Length)
            {
                var instance = instanceArray[i];

                // Items that fail to parse or fail the filter are skipped silently. Contains keeps
                // only the first occurrence, so the order of first appearance is preserved.
                if (TryParse(instance, out var newInstance))
                    if (IsItemValid(newInstance))
                    {
                        if (!newInstancesList.Contains(newInstance))
                            newInstancesList.Add(newInstance);
                    }

                i++;
            }
        }

        // Falls back to the default when nothing valid was found, and to an empty array if that
        // default is null.
        return newInstancesList.Any() ? newInstancesList.ToArray() : defaultValueArray ?? new T[0];
    }
}
