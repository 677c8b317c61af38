/*
 * Matches strings against a pattern in which '*' stands for any run of characters and '?' for any
 * single one, optionally ignoring case by lower-casing both sides invariantly. The constructor
 * sorts star-only patterns into prefix, suffix or infix cases so IsMatch can use a single string
 * call; everything else goes through a backtracking scan.
 */
using System;

internal sealed class WildcardMatcher
{
	public WildcardMatcher(string pattern) : this(pattern, false)
	{
	}

	public WildcardMatcher(string pattern, bool ignoreCase)
	{
		this.ignoreCase = ignoreCase;
		if (pattern == null)
		{
			pattern = string.Empty;
		}
		this.pattern = (this.ignoreCase ? pattern.ToLowerInvariant() : pattern);
		this.hasWildcards = (this.pattern.IndexOf('*') >= 0 || this.pattern.IndexOf('?') >= 0);
		this.hasQuestionMark = (this.pattern.IndexOf('?') >= 0);
		// Without '?', patterns are classified: no star keeps only a prefix, a single leading star
		// a suffix, a single trailing star a prefix, and leading plus trailing stars with none
		// between an infix; e.g. "*log*" yields infix "log", while "a*b" sets none and falls to
		// the scan.
		if (!this.hasQuestionMark)
		{
			int firstStar = this.pattern.IndexOf('*');
			if (firstStar < 0)
			{
				this.prefix = this.pattern;
				return;
			}
			int lastStar = this.pattern.LastIndexOf('*');
			if (firstStar == 0 && lastStar == 0)
			{
				this.suffix = this.pattern.Substring(1);
				return;
			}
			if (firstStar == this.pattern.Length - 1 && lastStar == this.pattern.Length - 1)
			{
				this.prefix = this.pattern.Substring(0, this.pattern.Length - 1);
				return;
			}
			if (firstStar == 0 && lastStar == this.pattern.Length - 1)
			{
				if (this.pattern.Length >= 2)
				{
					string inner = this.pattern.Substring(1, this.pattern.Length - 2);
					if (inner.IndexOf('*') < 0)
					{
						this.infix = inner;
					}
					return;
				}
				this.infix = string.Empty;
			}
		}
	}

	public bool IsMatch(string value)
	{
		string text = (value == null) ? string.Empty : value;
		if (this.ignoreCase)
		{
			text = text.ToLowerInvariant();
		}
		if (!this.hasWildcards)
		{
			return string.Equals(this.pattern, text, StringComparison.Ordinal);
		}
		if (this.pattern == StringTable.bj(54162))
		{
			return true;
		}
		if (!this.hasQuestionMark)
		{
			if (this.suffix != null)
			{
				return text.EndsWith(this.suffix, StringComparison.Ordinal);
			}
			if (this.prefix != null && this.infix == null)
			{
				return text.StartsWith(this.prefix, StringComparison.Ordinal);
			}
			if (this.infix != null)
			{
				return text.IndexOf(this.infix, StringComparison.Ordinal) >= 0;
			}
		}
		// The scan remembers the last star and the text position it absorbed, and on a mismatch
		// retries with that star taking one more character. E.g. "a*c" against "abc": the star
		// first matches nothing, 'c' fails against 'b', so the star takes "b" and 'c' then
		// matches.
		int patternIndex = 0;
		int textIndex = 0;
		int starIndex = -1;
		int markIndex = 0;
		while (textIndex < text.Length)
		{
			if (patternIndex < this.pattern.Length && (this.pattern[patternIndex] == '?' || this.pattern[patternIndex] == text[textIndex]))
			{
				patternIndex++;
				textIndex++;
			}
			else if (patternIndex < this.pattern.Length && this.pattern[patternIndex] == '*')
			{
				starIndex = (patternIndex += 1);
				markIndex = textIndex;
			}
			else if (starIndex != -1)
			{
				patternIndex = starIndex;
				textIndex = (markIndex += 1);
			}
			else
			{
				return false;
			}
		}
		// Trailing stars may match nothing, so they are skipped before requiring that the whole
		// pattern was used.
		while (patternIndex < this.pattern.Length && this.pattern[patternIndex] == '*')
		{
			patternIndex++;
		}
		return patternIndex == this.pattern.Length;
	}

	private readonly string pattern;

	private readonly bool hasWildcards;

	private readonly bool hasQuestionMark;

	private readonly bool ignoreCase;

	private readonly string prefix;

	private readonly string suffix;

	private readonly string infix;
}
