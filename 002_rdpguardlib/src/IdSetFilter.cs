/*
 * Holds an enabled flag and a list of ushort ids, with value equality, a Base64 text form and a
 * short description. ToBase64 writes the flag, plus the ids when there are any, as XML that is
 * encoded in UTF-8 and then Base64. FromBase64 reads that form back and falls back to defaults on
 * error. Equals and GetHashCode both treat the ids as an unordered collection.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
internal sealed class IdSetFilter
{
    private static readonly string RootName = StringTable.bj(59769);
    private static readonly string EnabledName = StringTable.bj(59799);
    private static readonly string IdsName = StringTable.bj(59796);

    public bool Enabled
    {
        get
        {
            return enabled;
        }
        set
        {
            enabled = value;
        }
    }

    /// <summary>
    /// True only when the filter is disabled and lists at least one id; Describe uses this to
    /// decide whether to show the ids.
    /// </summary>
    public bool HasExclusions
    {
        get
        {
            return !this.Enabled && Ids.Length != 0;
        }
    }

    public override bool Equals(object other)
    {
        if (other == null)
        {
            return false;
        }

        if ((object)this == other)
        {
            return true;
        }

        if (other.GetType() != GetType())
        {
            return false;
        }

        return this.IsEqualTo((IdSetFilter)other);
    }

    /// <summary>
    /// Equal when Enabled matches and both arrays hold the same values with the same counts, in any
    /// order. For example, {3,1} equals {1,3}, but {1,1,3} does not equal {1,3}.
    /// </summary>
    private bool IsEqualTo(IdSetFilter other)
    {
        if (this.Enabled == other.Enabled)
        {
            if (KeySelectors.OrderKey == null)
            {
                KeySelectors.OrderKey = new System.Func<ushort, ushort>(KeySelectors.Instance.OrderByValue);
            }

            if (KeySelectors.CompareKey == null)
            {
                KeySelectors.CompareKey = new System.Func<ushort, ushort>(KeySelectors.Instance.CompareByValue);
            }

            return System.Linq.Enumerable.SequenceEqual<ushort>(System.Linq.Enumerable.OrderBy<ushort, ushort>(Ids, KeySelectors.OrderKey), System.Linq.Enumerable.OrderBy<ushort, ushort>(other.Ids, KeySelectors.CompareKey));
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Mixes in Enabled with the FNV offset and prime, then XORs in the sum of the id hashes.
        // The sum ignores order, which keeps it consistent with Equals.
        int hash = (unchecked(-2128831035 * 16777619) ^ this.Enabled.GetHashCode()) * 16777619;
        int idsHash;
        if (Ids != null)
        {
            System.Func<ushort, int> hashSelector = KeySelectors.HashKey;
            if (hashSelector == null)
            {
                hashSelector = new System.Func<ushort, int>(KeySelectors.Instance.HashValue);
                KeySelectors.HashKey = hashSelector;
            }

            idsHash = System.Linq.Enumerable.Sum<ushort>(Ids, hashSelector);
        }
        else
        {
            idsHash = 0;
        }

        return hash ^ idsHash;
    }

    public string ToBase64()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(StringTable.bj(60495) + RootName + StringTable.bj(60790));
        builder.AppendFormat(StringTable.bj(60786), EnabledName, Enabled);
        // The ids element is left out when the list is empty; FromBase64 then keeps the default
        // empty array.
        if (Ids.Length != 0)
        {
            builder.AppendFormat(StringTable.bj(60786), IdsName, UShortListText.ToText(Ids));
        }

        builder.Append(StringTable.bj(60851) + RootName + StringTable.bj(60790));
        return System.Convert.ToBase64String(new System.Text.UTF8Encoding().GetBytes(builder.ToString()));
    }

    /// <summary>
    /// Null or empty input gives the defaults: enabled, with no ids. Any failure is logged together
    /// with the input, such as bad Base64, invalid XML, or a missing or unparsable Enabled element.
    /// The filter is then returned with whatever was set before the failure.
    /// </summary>
    public static IdSetFilter FromBase64(string text)
    {
        IdSetFilter filter = new IdSetFilter();
        if (string.IsNullOrEmpty(text))
        {
            return filter;
        }

        try
        {
            System.Xml.XmlElement root = SafeXmlDocument.FromXml(new System.Text.UTF8Encoding().GetString(System.Convert.FromBase64String(text))).DocumentElement;
            filter.Enabled = bool.Parse(root[EnabledName].InnerText);
            if (root[IdsName] != null)
            {
                filter.Ids = UShortListText.ParseUShorts(root[IdsName].InnerText, null);
            }
        }
        catch (System.Exception ex)
        {
            Logger.j(string.Format(StringTable.bj(59937), text, ex));
        }

        return filter;
    }

    public string Describe()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(string.Format(StringTable.bj(60062), this.Enabled));
        if (this.HasExclusions)
        {
            builder.Append(StringTable.bj(60064) + UShortListText.ToText(Ids) + StringTable.bj(59762));
        }

        return builder.ToString();
    }

    private bool enabled = true;
    public ushort[] Ids = new ushort[0];
    /// <summary>
    /// Identity key selectors and a hash selector, cached as delegates after first use.
    /// </summary>
    [System.Serializable]
    private sealed class KeySelectors
    {
        public static readonly KeySelectors Instance = new KeySelectors();
        public static System.Func<ushort, ushort> OrderKey;
        public static System.Func<ushort, ushort> CompareKey;
        public static System.Func<ushort, int> HashKey;

        internal ushort OrderByValue(ushort value)
        {
            return value;
        }

        internal ushort CompareByValue(ushort value)
        {
            return value;
        }

        internal int HashValue(ushort value)
        {
            return value.GetHashCode();
        }
    }
}
