/*
 * String helpers that test text against several substrings or prefixes, split it into trimmed
 * non-empty pieces on chars or strings, parse one separator-joined pair, and keep only letters,
 * digits and a fixed set of symbols. All the split helpers go through SplitTrimmed or SplitByAny.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class StringExtensions {
    /// <summary>
    /// An empty values array gives false. Contains(string) compares ordinally, while
    /// StartsWith(string) in StartsWithAny uses the current culture.
    /// </summary>
    public static bool ContainsAny(this string text, string[] values) {
        return Enumerable.Any(values, (value) => {
            return text.Contains(value);
        });
    }
    public static bool StartsWithAny(this string text, string[] prefixes) {
        return Enumerable.Any(prefixes, (prefix) => {
            return text.StartsWith(prefix);
        });
    }
    /// <summary>
    /// A "\r\n" pair yields an empty entry between the two chars, which RemoveEmptyEntries drops.
    /// </summary>
    public static string[] SplitLines(this string text) {
        return text.SplitTrimmed(new[] { '\r', '\n', });
    }
    public static string[] SplitWords(this string text) {
        return text.SplitOn(' ');
    }
    public static string[] SplitLinesAndSpaces(this string text) {
        return text.SplitTrimmed(new[] { '\r', '\n', ' ', });
    }
    public static string[] SplitCommas(this string text) {
        return text.SplitOn(',');
    }
    public static string[] SplitCommaOrSpace(this string text) {
        return text.SplitTrimmed(new[] { ',', ' ', });
    }
    public static string[] SplitColons(this string text) {
        return text.SplitOn(':');
    }
    public static string[] SplitDots(this string text) {
        return text.SplitOn('.');
    }
    /// <summary>
    /// Empty entries are removed before trimming, so whitespace-only pieces survive as empty
    /// strings: "a, ,b" split on commas gives "a", "" and "b".
    /// </summary>
    public static string[] SplitTrimmed(this string text, char[] separators, bool trimEntries = true) {
        return text.Split(separators, StringSplitOptions.RemoveEmptyEntries).Select((entry) => {
            return trimEntries ? entry.Trim() : entry;
        }).ToArray();
    }
    public static string[] SplitOn(this string text, char separator) {
        return text.SplitTrimmed(new[] { separator, }, true);
    }
    public static string[] SplitByAny(this string text, string[] separators, bool trimEntries = true) {
        return text.Split(separators, StringSplitOptions.RemoveEmptyEntries).Select((entry) => {
            return trimEntries ? entry.Trim() : entry;
        }).ToArray();
    }
    public static string[] SplitBy(this string text, string separator) {
        return text.SplitByAny(new[] { separator, }, true);
    }
    /// <summary>
    /// Exactly two parts are needed: "k=v=w" split on "=" gives three and "=v" gives one, so both
    /// return false with a default pair.
    /// </summary>
    public static bool TryParsePair(this string text, string separator, out KeyValuePair<string, string> pair) {
        var parts = text.SplitByAny(new[] { separator, }, true);
        if (2 != parts.Length) {
            pair = default(KeyValuePair<string, string>);
            return false;
        }
        pair = new KeyValuePair<string, string>(parts[0], parts[1]);
        return true;
    }
    /// <summary>
    /// Keeps Unicode letters and digits, '@', the space and the listed punctuation. Tabs,
    /// underscores and other characters are dropped, so "a_b!\tc" becomes "abc".
    /// </summary>
    public static string FilterWordCharacters(this string text) {
        var source = text;
        return new string(Enumerable.ToArray(Enumerable.Where(source, (character) => {
            bool isLetterOrDigit = char.IsLetterOrDigit(character);
            if (isLetterOrDigit || '@' == character) {
                return true;
            }
            switch(character) {
            case '/':
            case '<':
            case '(':
            case '$':
            case '-':
            case '*':
            case ',':
            case '.':
            case '=':
            case '>':
            case ')':
            case ':':
                return true;
            default:
                return ' ' == character;
            }
        })));
    }
}
