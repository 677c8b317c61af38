/*
 * Joins arrays into one delimited string and parses such text back into a filtered array.
 * SplitAndFilter splits with StringExtensions.SplitCommaTrimmed and converts each part with the
 * TryParse-style delegate. It drops parts that fail to parse or that the predicate rejects, and
 * removes duplicates. The fallback array is returned when nothing survives.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Configuration
{
    /// <summary>
    /// CSV Helper class
    /// </summary>
    /// <typeparam name="T0"></typeparam>
    internal sealed class ListParser<T0>
    {
        /// <summary>
        /// Convert an array of <typeparamref name="T0"/> into a CSV string
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public string Join(T0[] items)
        {
            // string.Join<T0> calls ToString on each item and writes null items as empty text.
            string rc = string.Join<T0>(StringDecoder.dna(15686), items);

            return rc;
        }

        public T0[] SplitAndFilter(string text, T0[] defaults, ListParser<T0>.ErrorHandlerCache parse, ListParser<T0>.ItemPredicate accept)
        {
            int index;
            string part;
            T0 item = default;
            var rc = new List<T0>();

            var parts = string.IsNullOrEmpty(text) ? new string[] { } : StringExtensions.SplitCommaTrimmed(text);
            for (index = 0; index < parts.Length; index++)
            {
                part = parts[index];

                var parsed = parse.Invoke(part, out item);

                if (parsed)
                {
                    var accepted = accept.Invoke(item);
                    if (accepted)
                    {
                        // Contains uses the type's default equality and scans the list, so the
                        // first occurrence keeps its position.
                        if (!rc.Contains(item))
                            rc.Add(item);
                    }
                }
            }

            // Example with int parsing and an accept-all predicate: parts "3","x","3" give [3],
            // because "x" fails and the second 3 is a duplicate. If no part survives, defaults is
            // returned, or an empty array when defaults is null, so the result is never null.
            var result = rc.Any() ? rc.ToArray() : defaults ?? new T0[] { };

            return result;
        }

        /// <summary>
        /// Shaped like int.TryParse: it returns false when the text can't be converted, and that
        /// part is then skipped.
        /// </summary>
        public delegate bool ErrorHandlerCache(string text, out T0 value);

        public delegate bool ItemPredicate(T0 value);
    }
}
