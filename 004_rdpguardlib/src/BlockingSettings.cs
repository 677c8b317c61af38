/*
 * Holds an enabled flag and a list of ushort pattern values, compares two instances by value, and
 * converts them to and from a Base64-encoded UTF-8 XML string. Serialize writes a root element
 * with a child for the flag and, only when patterns exist, a child for the patterns. Deserialize
 * reads the same tags back through XmlLoader and UShortArrayCodec. Equality ignores pattern order,
 * and Describe builds a readable summary.
 */
#region Using Directives

using System;
using System.Linq;
using System.Text;

#endregion

public class BlockingSettings
{
    public const string SectionName = "AdvancedBlockingSettings";

    private static readonly string rootTag;
    private static readonly string enabledTag;
    private static readonly string patternsTag;

    private bool enabled = true;
    public ushort[] Patterns = new ushort[0];

    public bool Enabled
    {
        get => enabled;
        set => enabled = value;
    }

    /// <summary>
    /// True only when blocking is off but patterns remain. For example, Enabled false with Patterns
    /// {3389} gives true, while Enabled true gives false whatever the patterns are.
    /// </summary>
    public bool HasDisabledRules => !Enabled && Patterns.Length > 0;

    public override bool Equals(object _v2)
    {
        if (_v2 == null)
            return false;

        if (ReferenceEquals(this, _v2))
            return true;

        // The exact type check means an instance of a derived class never equals a base-class
        // instance, even when its fields match.
        return _v2.GetType() == GetType() ? EqualsCore((BlockingSettings) _v2) : false;
    }

    public bool IsEqualTo(BlockingSettings _v2)
    {
        if (ReferenceEquals(_v2, null))
            return false;

        return ReferenceEquals(this, _v2) || EqualsCore(_v2);
    }

    private bool EqualsCore(BlockingSettings _v2)
    {
        // Both arrays are sorted before comparing, so {2,1} equals {1,2}. Duplicates still count,
        // so {1,1,2} differs from {1,2}.
        return Enabled == _v2.Enabled && Patterns.OrderBy(k => k).SequenceEqual(_v2.Patterns.OrderBy(k => k));
    }

    public override int GetHashCode()
    {
        // Summing the pattern hashes is order-independent, which keeps the hash consistent with
        // EqualsCore ignoring order.
        return (unchecked(-2128831035 * 16777619) ^ Enabled.GetHashCode()) * 16777619 ^
               (Patterns != null ? Patterns.Sum(k => k.GetHashCode()) : 0);
    }

    public static bool operator ==(BlockingSettings _set1, BlockingSettings _set2)
    {
        // Two nulls are equal. A null and a non-null are not.
        return !ReferenceEquals(_set1, null) ? _set1.IsEqualTo(_set2) : ReferenceEquals(_set2, null);
    }

    public static bool operator !=(BlockingSettings _set1, BlockingSettings _set2)
    {
        return !(_set1 == _set2);
    }

    public string Serialize()
    {
        var _sb = new StringBuilder();
        // Tag names come from the static constructor, so Serialize and Deserialize always agree on
        // element names.
        _sb.Append(ex.GetString(28504) + rootTag + ex.GetString(28506));
        _sb.AppendFormat(ex.GetString(28508), enabledTag, Enabled);

        // Skipped when empty. Deserialize then keeps the empty default array.
        if (Patterns.Length > 0)
            _sb.AppendFormat(ex.GetString(28508), patternsTag, UShortArrayCodec.ToDelimited(Patterns));

        _sb.Append(ex.GetString(28491) + rootTag + ex.GetString(28506));
        // The text is turned into UTF-8 bytes and then Base64; Deserialize reverses both steps in
        // the opposite order.
        return Convert.ToBase64String(new UTF8Encoding().GetBytes(_sb.ToString()));
    }

    public static BlockingSettings Deserialize(string advancedBlockingSettingsString)
    {
        BlockingSettings settings = new BlockingSettings();

        // Null or empty input yields the defaults: Enabled true and no patterns.
        if (string.IsNullOrEmpty(advancedBlockingSettingsString))
            return settings;

        try
        {
            var advancedBlockingSettings = XmlLoader.FromXml(new UTF8Encoding().GetString(
                    Convert.FromBase64String(advancedBlockingSettingsString)))
                .DocumentElement;

            // A missing flag element makes the indexer return null, and non-boolean text makes
            // bool.Parse throw; both cases land in the catch.
            settings.Enabled = bool.Parse(advancedBlockingSettings[enabledTag].InnerText);

            if (advancedBlockingSettings[patternsTag] != null)
                settings.Patterns = UShortArrayCodec.ParseUShorts(advancedBlockingSettings[patternsTag].InnerText, null);
        }
        catch (Exception _ex)
        {
            // Any decode, parse or lookup failure is reported with both the raw input and the
            // exception.
            ConsoleOutput.ThrowError(
                string.Format(ex.GetString(28494),
                    advancedBlockingSettingsString,
                    _ex));
        }

        // If the error call returns, fields set before the failure keep their parsed values and
        // the rest stay at their defaults.
        return settings;
    }

    public string Describe()
    {
        var _sb = new StringBuilder();
        _sb.Append(string.Format(ex.GetString(28422), Enabled));

        // Patterns are listed only when blocking is disabled and some remain.
        if (HasDisabledRules)
            _sb.Append(ex.GetString(24827) + UShortArrayCodec.ToDelimited(Patterns) + ex.GetString(24810));

        return _sb.ToString();
    }

    static BlockingSettings()
    {
        rootTag = ex.GetString(24813);
        enabledTag = ex.GetString(24786);
        patternsTag = ex.GetString(24815);
    }
}
