using System;

/// <summary>
/// Wildcard matcher where '*' matches any run of characters and '?' matches exactly one. With the
/// case flag set, both the pattern and the input are lowercased with the invariant culture.
/// </summary>
internal sealed class GlobPattern
{
    private readonly string Data;

    private readonly bool RuleDifferenceRemainder;

    private readonly bool RuleMaxValue;

    private readonly bool RuleSet;

    private readonly string SmallestValue;

    private readonly string OtherDataRuleMax;

    private readonly string OtherDataRuleSet;

    public GlobPattern(string rule) : this(rule, false)
    {
    }

    public GlobPattern(string rule, bool Comparison)
    {
        RuleSet = Comparison;
        // A null pattern is treated as empty, so it matches only empty or null input.
        if (rule == null)
        {
            rule = string.Empty;
        }
        Data = (RuleSet ? rule.ToLowerInvariant() : rule);
        RuleDifferenceRemainder = (Data.IndexOf('*') >= 0 || !(Data.IndexOf('?') < 0));
        RuleMaxValue = (Data.IndexOf('?') >= 0);
        // A '?' anywhere skips the shortcut forms and always uses the general loop in IsMatch.
        if (RuleMaxValue)
        {
            return;
        }
        // Shortcut forms without '?': no '*' at all, a single leading '*' (suffix test), a single
        // trailing '*' (prefix test), or '*' only at both ends (contains test). For example,
        // "*abc*" stores "abc" in SmallestValue. Any other layout leaves all three fields null and
        // uses the loop.
        int BiggestValue = Data.IndexOf('*');
        if (BiggestValue < 0)
        {
            // This value is only read when a wildcard is present, so in practice a plain pattern
            // is compared directly in IsMatch.
            OtherDataRuleMax = Data;
            return;
        }
        int OtherDataMaxSet = Data.LastIndexOf('*');
        if (BiggestValue == 0 && OtherDataMaxSet == 0)
        {
            OtherDataRuleSet = Data.Substring(1);
        }
        else if (BiggestValue == Data.Length - 1 && OtherDataMaxSet == Data.Length - 1)
        {
            OtherDataRuleMax = Data.Substring(0, Data.Length - 1);
        }
        else if (BiggestValue == 0 && OtherDataMaxSet == Data.Length - 1 && Data.IndexOf('*', 1) == OtherDataMaxSet)
        {
            if (Data.Length >= 2)
            {
                SmallestValue = Data.Substring(1, Data.Length - 2);
            }
            else
            {
                SmallestValue = string.Empty;
            }
        }
    }

    public bool IsMatch(string App)
    {
        // Null input is treated as empty.
        string text = App;
        if (App == null)
        {
            text = string.Empty;
        }
        string OtherDataRemainder = text;
        if (RuleSet)
        {
            OtherDataRemainder = OtherDataRemainder.ToLowerInvariant();
        }
        // Without wildcards, the match is an exact ordinal comparison after the optional
        // lowercasing.
        if (!RuleDifferenceRemainder)
        {
            return string.Equals(Data, OtherDataRemainder, StringComparison.Ordinal);
        }
        if (Data == ResourceStrings.Lookup(60830))
        {
            return true;
        }
        if (!RuleMaxValue)
        {
            if (OtherDataRuleSet != null)
            {
                return OtherDataRemainder.EndsWith(OtherDataRuleSet, StringComparison.Ordinal);
            }
            if (OtherDataRuleMax != null && SmallestValue == null)
            {
                return OtherDataRemainder.StartsWith(OtherDataRuleMax, StringComparison.Ordinal);
            }
            if (SmallestValue != null)
            {
                return OtherDataRemainder.IndexOf(SmallestValue, StringComparison.Ordinal) >= 0;
            }
        }
        // Greedy matching with single-star backtracking. On a mismatch after a '*', the pattern
        // returns to just past that star and the star absorbs one more text character. This runs
        // in O(n·m) worst case without recursion.
        int patternIndex = 0;
        int textIndex = 0;
        int starIndex = -1;
        int starTextIndex = 0;
        while (textIndex < OtherDataRemainder.Length)
        {
            if (patternIndex < Data.Length && (Data[patternIndex] == '?' || Data[patternIndex] == OtherDataRemainder[textIndex]))
            {
                patternIndex++;
                textIndex++;
            }
            else if (patternIndex < Data.Length && Data[patternIndex] == '*')
            {
                starIndex = patternIndex = patternIndex + 1;
                starTextIndex = textIndex;
            }
            else if (starIndex != -1)
            {
                patternIndex = starIndex;
                textIndex = starTextIndex = starTextIndex + 1;
            }
            else
            {
                return false;
            }
        }
        // Any trailing stars can match an empty remainder of the text.
        while (patternIndex < Data.Length && Data[patternIndex] == '*')
        {
            patternIndex++;
        }
        return patternIndex == Data.Length;
    }
}
