/*
 * Renders a dictionary as indented text with one "key delimiter value" line per entry. Values that
 * are string-keyed dictionaries are rendered recursively, two columns deeper. Sequences are joined
 * on one line, and any other value goes through its string form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Configuration
{
    static class IndentedFormatter
    {

        /// <summary>
        /// Serializes a dictionary, as an assignment declaration.
        /// </summary>
        /// <param name="tabCount">Number of tabs to indent.</param>
        public static string ToIndentedString<T>(this IDictionary<string, T> _dictionary, int tabCount = 0,
            bool padLeft = false, string delimiter = ":", string customTabValuePrefix = null,
            bool append_new_lines = false)
        {
            // Returning early on an empty dictionary also keeps Max below from throwing on an
            // empty key set.
            if (_dictionary == null || _dictionary.Count == 0)
                return string.Empty;

            var str = new StringBuilder();
            if (tabCount == 0)
                str.AppendLine();

            // This is the longest key length. With keys "a" and "abc" and padLeft set, "a" becomes
            // "a  ", so the delimiters line up.
            var padding = _dictionary.Keys.Max(k => k.Length);
            var valuePrefix = string.IsNullOrEmpty(customTabValuePrefix) ? string.Empty : StringDecoder.dna(12955) + customTabValuePrefix + StringDecoder.dna(11799);
            var valueSuffix = string.IsNullOrEmpty(customTabValuePrefix) ? string.Empty : StringDecoder.dna(11822);

            foreach (var item in _dictionary.Keys)
            {
                str.Append(valuePrefix + new string(' ', tabCount) + (padLeft ? item.PadRight(padding) : item) + valueSuffix + delimiter + StringDecoder.dna(11836));

                if (_dictionary[item] is IDictionary<string, object>)
                {
                    // Nested levels pass padLeft false, so their keys are not aligned to each
                    // other.
                    str.Append(StringDecoder.dna(11737) + (_dictionary[item] as IDictionary<string, object>).ToIndentedString(tabCount + 2, false, StringDecoder.dna(10071)) + StringDecoder.dna(11737));
                }
                else if (_dictionary[item] is IDictionary<string, string>)
                {
                    str.Append(StringDecoder.dna(11737) + (_dictionary[item] as IDictionary<string, string>).ToIndentedString(tabCount + 2, false, StringDecoder.dna(10071)) + StringDecoder.dna(11737));
                }
                else if (_dictionary[item] is IEnumerable<T>)
                {
                    // The sequence check comes after the dictionary checks, because a dictionary
                    // would otherwise be joined as key-value pairs.
                    str.AppendLine(string.Join(StringDecoder.dna(10069), _dictionary[item] as IEnumerable<T>));
                }
                else
                {
                    str.AppendLine(_dictionary[item] + string.Empty);
                }

                if (append_new_lines)
                    str.AppendLine();
            }

            // Only the trailing line breaks added by AppendLine are removed. Leading ones, such as
            // the one added at depth zero, stay.
            return str.ToString().TrimEnd('\r', '\n');
        }
    }
}
