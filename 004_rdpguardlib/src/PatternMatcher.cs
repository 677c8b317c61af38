/*
 * Wraps a Regex built from a plain pattern. The text is escaped with Regex.Escape so that it
 * matches literally, then two escaped sequences are swapped for regex fragments, and the result is
 * wrapped in a fixed prefix and suffix.
 */
#region Using Directives

using System;
using System.Text.RegularExpressions;

#endregion

public class PatternMatcher
{
    private readonly Regex regex;

    public PatternMatcher(string _pattern)
    {
        regex = new Regex(ToRegexPattern(_pattern));
    }

    public PatternMatcher(string _pattern, RegexOptions _options)
    {
        regex = new Regex(ToRegexPattern(_pattern), _options);
    }

    public bool IsMatch(string _text)
    {
        return regex.IsMatch(_text);
    }

    private static string ToRegexPattern(string _pattern)
    {
        return ex.GetString(25312) +
               Regex.Escape(_pattern).Replace(ex.GetString(25314), ex.GetString(25317)).Replace(ex.GetString(25320), ex.GetString(25323)) +
               ex.GetString(25325);
    }
}
