/*
 * Holds seven on/off switches that all start true, and turns them into text, into a key/value map
 * and back from text. ToText and ToDictionary read the fields in a fixed order and take their
 * format strings and keys from ResourceStrings lookups. ToEnabledList builds on ToDictionary.
 * Parse sets each flag by a substring test on the input, so any flag whose marker is absent comes
 * out false. DisplayNames is a static table of seven looked-up string pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

sealed class FeatureFlags
{
    public string ToText()
    {
        StringBuilder builder = new StringBuilder();
        // No separator is added between the pieces, so any spacing between flags has to come from
        // the format strings themselves.
        builder.Append(string.Format(ResourceStrings.Lookup(57394), FlagOne));
        builder.Append(string.Format(ResourceStrings.Lookup(57598), FlagTwo));
        builder.Append(string.Format(ResourceStrings.Lookup(57853), FlagThree));
        builder.Append(string.Format(ResourceStrings.Lookup(57815), FlagFour));
        builder.Append(string.Format(ResourceStrings.Lookup(57913), FlagFive));
        builder.Append(string.Format(ResourceStrings.Lookup(57889), FlagSix));
        builder.Append(string.Format(ResourceStrings.Lookup(57981), FlagSeven));
        return builder.ToString();
    }

    public Dictionary<string, object> ToDictionary()
    {
        // Indexer-style initializers use assignment, so if two lookups returned the same string
        // the later flag would silently overwrite the earlier one instead of throwing.
        return new Dictionary<string, object>
        {
            [ResourceStrings.Lookup(57926)] = FlagOne,
            [ResourceStrings.Lookup(58029)] = FlagTwo,
            [ResourceStrings.Lookup(58102)] = FlagThree,
            [ResourceStrings.Lookup(58084)] = FlagFour,
            [ResourceStrings.Lookup(58075)] = FlagFive,
            [ResourceStrings.Lookup(58056)] = FlagSix,
            [ResourceStrings.Lookup(58168)] = FlagSeven,
        };
    }

    public string ToEnabledList()
    {
        string separator = ResourceStrings.Lookup(58159);
        // The cast is valid because every value ToDictionary stores is a boxed bool. For example,
        // with only FlagTwo and FlagFive true, the result is their two keys joined by the
        // separator; with none true it is an empty string.
        return string.Join(separator, ToDictionary().Where(pair => (bool)pair.Value).Select(pair => pair.Key));
    }

    public static FeatureFlags Parse(string text)
    {
        // string.Contains is an ordinal, case-sensitive substring test with no word boundaries,
        // and a null text throws NullReferenceException on the first test.
        return new FeatureFlags()
        {
            FlagOne = text.Contains(ResourceStrings.Lookup(58147)),
            FlagTwo = text.Contains(ResourceStrings.Lookup(60192)),
            FlagThree = text.Contains(ResourceStrings.Lookup(60176)),
            FlagFour = text.Contains(ResourceStrings.Lookup(60166)),
            FlagFive = text.Contains(ResourceStrings.Lookup(60277)),
            FlagSix = text.Contains(ResourceStrings.Lookup(60266)),
            FlagSeven = text.Contains(ResourceStrings.Lookup(60250))
        };
    }

    /// <summary>
    /// A freshly constructed instance has every flag on, whereas Parse output has a flag on only
    /// when its marker is found.
    /// </summary>
    public bool FlagOne = true;
    public bool FlagTwo = true;
    public bool FlagThree = true;
    public bool FlagFour = true;
    public bool FlagFive = true;
    public bool FlagSix = true;
    public bool FlagSeven = true;

    public static Dictionary<string, string> DisplayNames = new Dictionary<string, string>()
    {
        [ResourceStrings.Lookup(60228)] = ResourceStrings.Lookup(60341),
        [ResourceStrings.Lookup(60315)] = ResourceStrings.Lookup(60299),
        [ResourceStrings.Lookup(60392)] = ResourceStrings.Lookup(60382),
        [ResourceStrings.Lookup(60468)] = ResourceStrings.Lookup(60436),
        [ResourceStrings.Lookup(60417)] = ResourceStrings.Lookup(60534),
        [ResourceStrings.Lookup(60513)] = ResourceStrings.Lookup(60497),
        [ResourceStrings.Lookup(60593)] = ResourceStrings.Lookup(60576)
    };
}
