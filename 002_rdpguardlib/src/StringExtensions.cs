/*
 * Extension helpers for splitting, filtering and parsing text. Every split helper ends in
 * SplitTrimmed or SplitByAny, which drop empty pieces before trimming; the number and date parsers
 * use the invariant culture and return a fallback rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

static class StringExtensions
{
    public static bool ContainsAny(this string value, string[] prefixes)
    {
        // Tests prefixes only, not substrings, with culture-sensitive StartsWith; an empty array
        // gives false.
        return prefixes.Any(prefix => value.StartsWith(prefix));
    }

    public static string[] SplitLines(this string text)
    {
        // A CRLF pair leaves no blank entry, but a line of spaces is kept and trimmed to an empty
        // string.
        return text.SplitTrimmed(new char[] { '\r', '\n' });
    }

    public static string[] SplitWords(this string text)
    {
        return text.SplitBy(' ');
    }

    public static string[] SplitCommas(this string text)
    {
        return text.SplitBy(',');
    }

    public static string[] SplitCommaOrSpace(this string text)
    {
        // "a, b" gives a and b, since the empty piece between the comma and the space is dropped.
        return text.SplitTrimmed(new char[] { ',', ' ' });
    }

    public static string[] SplitColons(this string text)
    {
        return text.SplitBy(':');
    }

    public static string[] SplitTrimmed(this string text, char[] separators, bool trimEntries = true)
    {
        return text.Split(separators, StringSplitOptions.RemoveEmptyEntries).Select<string, string>(part => trimEntries ? part.Trim() : part).ToArray();
    }

    public static string[] SplitBy(this string text, char separator)
    {
        return text.SplitTrimmed(new char[] { separator });
    }

    public static string[] SplitByAny(this string text, string[] separators, bool trimEntries = true)
    {
        return text.Split(separators, StringSplitOptions.RemoveEmptyEntries).Select<string, string>(part => trimEntries ? part.Trim() : part).ToArray();
    }

    public static string[] SplitByString(this string text, string separator)
    {
        return text.SplitByAny(new [] { separator });
    }

    public static bool TrySplitPair(this string text, string separator, out KeyValuePair<string, string> pair)
    {
        // Needs exactly two non-empty pieces: with separator "=", "a=b=c" and "=b" both fail,
        // while " k = v " gives k and v.
        var parts = text.SplitByAny(new [] { separator });
        if (parts.Length != 2)
        {
            pair = default(KeyValuePair<string, string>);
            return false;
        }

        pair = new KeyValuePair<string, string>(parts[0], parts[1]);
        return true;
    }

    public static string RemoveSeparators(this string text)
    {
        // Keeps Unicode letters and digits, space and the listed punctuation; tabs, quotes,
        // semicolons, underscores and all other characters are dropped.
        return new string(text.Where(c => Char.IsLetterOrDigit(c) || '@' == c || '(' == c || ')' == c || '<' == c || '>' == c || '*' == c || '.' == c || ',' == c || '=' == c || ':' == c || '$' == c || '-' == c || '/' == c || ' ' == c).ToArray());
    }

    public static bool EqualsIgnoreCase(this string text, string other)
    {
        return String.Equals(text, other, StringComparison.OrdinalIgnoreCase);
    }

    public static int ToIntOrDefault(this string text, int defaultValue = 0)
    {
        // Allows surrounding whitespace and a leading sign; overflow such as "2147483648" returns
        // the default.
        if (!System.Int32.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int result)) return defaultValue; return result;
    }

    public static long ToLongOrDefault(this string text, long defaultValue = 0L)
    {
        if (!System.Int64.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long result)) return defaultValue; return result;
    }

    public static DateTime? ParseUtcDate(this string text)
    {
        // A trailing Z or offset is honoured; text with neither parses as Unspecified, which
        // ToUniversalTime treats as local time.
        if (string.IsNullOrEmpty(text)) return null; if (!DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime date)) return null; return date.ToUniversalTime();
    }
}
