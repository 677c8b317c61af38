/*
 * String helpers for splitting, matching and filtering. The splitting methods all go through Split
 * with RemoveEmptyEntries and then optionally trim each part, so empty parts are dropped before
 * trimming, not after. TrySplitPair builds on SplitOnAny.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class StringExtensions
{
	public static bool ContainsAny(this string source, string[] values)
	{
		// Uses ordinal, case-sensitive Contains; an empty values array yields false.
		return values.Any((string value) => source.Contains(value));
	}

	public static string[] SplitOnComma(this string text)
	{
		return text.SplitOn(',');
	}

	public static string[] SplitWords(this string text)
	{
		return text.SplitAndTrim(new char[]
		{
			',',
			' '
		}, true);
	}

	public static string[] SplitAndTrim(this string text, char[] separators, bool trim = true)
	{
		// Example: "a, ,b" split on a comma gives "a", "", "b", because the middle part is " "
		// when empties are removed and only becomes empty once trimmed.
		return (from _part in text.Split(separators, StringSplitOptions.RemoveEmptyEntries)
		select (trim ? _part.Trim() : _part)).ToArray<string>();
	}

	public static string[] SplitOn(this string text, char separator)
	{
		return text.SplitAndTrim(new char[]
		{
			separator
		}, true);
	}

	public static string[] SplitOnAny(this string text, string[] separators, bool trim = true)
	{
		return (from _part in text.Split(separators, StringSplitOptions.RemoveEmptyEntries)
		select (trim ? _part.Trim() : _part)).ToArray<string>();
	}

	public static bool TrySplitPair(this string text, string separator, out KeyValuePair<string, string> pair)
	{
		string[] parts = text.SplitOnAny(new string[]
		{
			separator
		}, true);
		// Succeeds only with exactly two non-empty parts: "k=v" on "=" gives (k, v), while "k=v=w"
		// or "=v" fails.
		if (parts.Length == 2)
		{
			pair = new KeyValuePair<string, string>(parts[0], parts[1]);
			return true;
		}
		pair = default(KeyValuePair<string, string>);
		return false;
	}

	public static string KeepIdentifierChars(this string text)
	{
		// Keeps letters, digits and the punctuation listed in IsKeptChar, so "a;b!c" becomes
		// "abc".
		return new string(text.Where(new Func<char, bool>(StringExtensions.IsKeptChar)).ToArray<char>());
	}

	public static bool EqualsIgnoreCase(this string text, string other)
	{
		return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
	}

	public static bool StartsWithIgnoreCase(this string text, string prefix)
	{
		return text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
	}

	private static bool IsKeptChar(char c)
	{
		// IsLetterOrDigit accepts any Unicode letter or digit, not just ASCII.
		if (char.IsLetterOrDigit(c) || c == '@')
		{
			return true;
		}
		return c == '-' || c == '$' || c == '<' || c == '>' || c == '/' || c == '.' || c == ':' || c == ',' || c == '=' || c == '*' || c == '(' || c == ')' || c == ' ';
	}
}
