/*
 * Holds a filter record made of a title, a description, tags, item sources, an offset, a limit and
 * a creation time, and converts it to and from a JSON dictionary, a text form and XML. Parse picks
 * the JSON or the XML reader from the first character of its input. ToJson goes through
 * ToDictionary, so unset values never appear in the JSON. Equality, the == operators and hashing
 * all cover the same five members: title, description, limit, offset and creation time. Tags and
 * filters are not part of equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

public partial class PageFilter
{
    /// <summary>
    /// Concatenates the shared static Prefix with Title, so an empty Title yields the prefix alone.
    /// </summary>
    public string Key
    {
        get
        {
            return Prefix + Title;
        }
    }

    /// <summary>
    /// Adds only members that differ from their defaults. Empty strings and arrays, a zero or
    /// negative Offset or Limit, and a MinValue Created are left out, so a new PageFilter yields an
    /// empty dictionary.
    /// </summary>
    public Dictionary<string, object> ToDictionary()
    {
        var result = new Dictionary<string, object>();

        if (!string.IsNullOrEmpty(Title))
            result.Add(StringTable.bj(55730), Title);

        if (!string.IsNullOrEmpty(Description))
            result.Add(StringTable.bj(55724), Description);

        if (!EnumerableExtensions.IsNullOrEmpty(Tags))
            result.Add(StringTable.bj(55727), Tags);

        if (!EnumerableExtensions.IsNullOrEmpty(Filters))
            result.Add(StringTable.bj(55771), Filters);

        if (Offset > 0)
            result.Add(StringTable.bj(50612), Offset);

        if (Limit > 0)
            result.Add(StringTable.bj(50615), Limit);

        // MinValue marks an unset time. Any other value is stored as its ToBinary long, which
        // FromJson turns back with DateTime.FromBinary.
        if (Created != DateTime.MinValue)
            result.Add(StringTable.bj(50610), Created.ToBinary());

        return result;
    }

    /// <summary>
    /// Each member is set only when its key is present, and absent keys keep the field initializer
    /// values. Offset, Limit and Created are cast explicitly to long, so a token that is not
    /// numeric throws instead of being skipped.
    /// </summary>
    public static PageFilter FromJson(JObject a)
    {
        var filter = new PageFilter();
        JToken titleToken;

        if (a.TryGetValue(StringTable.bj(49685), out titleToken))
            filter.Title = titleToken.ToString();

        JToken descriptionToken;

        if (a.TryGetValue(StringTable.bj(49683), out descriptionToken))
            filter.Description = descriptionToken.ToString();

        JToken tagsToken;

        // Enumerates the token's children, so a JSON array becomes one string per element.
        if (a.TryGetValue(StringTable.bj(49694), out tagsToken))
            filter.Tags = tagsToken.Select(tag => tag.ToString()).ToArray();

        JToken filtersToken;

        if (a.TryGetValue(StringTable.bj(49724), out filtersToken))
            filter.Filters = filtersToken.ToObject<ItemSource[]>();

        JToken offsetToken;

        if (a.TryGetValue(StringTable.bj(49700), out offsetToken))
            filter.Offset = (long)offsetToken;

        JToken limitToken;

        if (a.TryGetValue(StringTable.bj(49744), out limitToken))
            filter.Limit = (long)limitToken;

        JToken createdToken;

        // FromBinary restores both the ticks and the Kind that ToBinary encoded in ToDictionary.
        if (a.TryGetValue(StringTable.bj(49747), out createdToken))
            filter.Created = DateTime.FromBinary((long)createdToken);

        return filter;
    }

    public string ToJson()
    {
        // Serializing the dictionary rather than the object keeps the omitted defaults out of the
        // output.
        return Newtonsoft.Json.JsonConvert.SerializeObject(this.ToDictionary());
    }

    /// <summary>
    /// Writes the same members as ToDictionary, except Filters, between a fixed opening string and
    /// a fixed closing string. Each member goes through one shared format string with a key and a
    /// value.
    /// </summary>
    public string ToText()
    {
        var a = new StringBuilder();
        a.Append(StringTable.bj(49768));

        if (!string.IsNullOrEmpty(Title))
            a.AppendFormat(StringTable.bj(46555), StringTable.bj(46586), Title);

        if (!string.IsNullOrEmpty(Description))
            a.AppendFormat(StringTable.bj(46555), StringTable.bj(46565), Description);

        // All tags are joined into a single value with a fixed separator.
        if (!EnumerableExtensions.IsNullOrEmpty(Tags))
            a.AppendFormat(StringTable.bj(46555), StringTable.bj(45720), string.Join(StringTable.bj(45723), Tags));

        if (Offset > 0)
            a.AppendFormat(StringTable.bj(46555), StringTable.bj(45701), Offset);

        if (Limit > 0)
            a.AppendFormat(StringTable.bj(46555), StringTable.bj(45696), Limit);

        if (Created != DateTime.MinValue)
            a.AppendFormat(StringTable.bj(46555), StringTable.bj(45699), Created.ToBinary());

        a.Append(StringTable.bj(45711));

        return a.ToString();
    }

    /// <summary>
    /// Null or empty input throws ArgumentNullException. Input starting with '{' is deserialized to
    /// a JObject and read by FromJson, and input starting with '&lt;' goes to FromXml. Anything
    /// else, including input with leading whitespace, throws NotSupportedException carrying the
    /// input text.
    /// </summary>
    public static PageFilter Parse(string a)
    {
        if (string.IsNullOrEmpty(a))
            throw new ArgumentNullException(StringTable.bj(45785));

        if ('{' == a[0])
            return FromJson(Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(a));

        if ('<' == a[0])
            return FromXml(a);

        throw new NotSupportedException(StringTable.bj(45836) + a);
    }

    /// <summary>
    /// Reads child elements of the document root by name, and a missing element leaves that member
    /// at its default. Any exception is logged together with the input, and the filter is returned
    /// with whatever members were set before the failure, so callers get no exception from this
    /// method.
    /// </summary>
    public static PageFilter FromXml(string a)
    {
        var filter = new PageFilter();

        try
        {
            var root = SafeXmlDocument.FromXml(a).DocumentRoot;
            var titleNode = root[StringTable.bj(45863)];

            if (titleNode != null)
                filter.Title = titleNode.InnerText;

            var descriptionNode = root[StringTable.bj(45858)];

            if (descriptionNode != null)
                filter.Description = descriptionNode.InnerText;

            var tagsNode = root[StringTable.bj(45869)];

            // Tags come from a single comma-separated text node.
            if (tagsNode != null)
                filter.Tags = StringExtensions.SplitCommas(tagsNode.InnerText);

            var offsetNode = root[StringTable.bj(45909)];

            // The text is parsed as int and then widened to the long field.
            if (offsetNode != null)
                filter.Offset = int.Parse(offsetNode.InnerText);

            var limitNode = root[StringTable.bj(46011)];

            if (limitNode != null)
                filter.Limit = int.Parse(limitNode.InnerText);

            var createdNode = root[StringTable.bj(45990)];

            if (createdNode != null)
                filter.Created = DateTime.FromBinary(long.Parse(createdNode.InnerText));
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bj(45986), ex, a));
        }

        return filter;
    }

    /// <summary>
    /// Requires an exact runtime type match, so an instance of a derived type never equals a base
    /// instance. A reference match returns true before any members are compared.
    /// </summary>
    public override bool Equals(object a)
    {
        if ((a != null) && (a.GetType() == GetType()))
        {
            if ((object)this == a)
                return true;

            return this.MembersEqual((PageFilter)a);
        }

        return false;
    }

    /// <summary>
    /// Unlike Equals, this does no runtime type check; a null argument yields false.
    /// </summary>
    public bool IsEqualTo(PageFilter a)
    {
        if ((object)a == null)
            return false;

        if ((object)this == (object)a)
            return true;

        return this.MembersEqual(a);
    }

    /// <summary>
    /// Two filters that differ only in Tags or Filters compare equal here.
    /// </summary>
    private bool MembersEqual(PageFilter a)
    {
        if (string.Equals(Title, a.Title) && (string.Equals(Description, a.Description) && (Limit == a.Limit && (Offset == a.Offset && DateTime.Equals(Created, a.Created)))))
            return true;

        return false;
    }

    /// <summary>
    /// Starts from the FNV offset basis times the prime 16777619. For each of the five compared
    /// members it then XORs in that member's hash and multiplies by 16777619. A null string
    /// contributes 0. Hashing exactly the members that MembersEqual compares gives equal filters
    /// equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
        return ((((((unchecked((int)2166136261 * 16777619) ^ ((Title != null)
                ? Title.GetHashCode()
                : 0)) * 16777619 ^
            ((Description != null) ? Description.GetHashCode() : 0)) * 16777619 ^
                Offset.GetHashCode()) * 16777619 ^
                    Limit.GetHashCode()) * 16777619 ^
                        Created.GetHashCode()));
    }

    /// <summary>
    /// Casting to object avoids re-entering this operator. Two nulls are equal, and null against a
    /// non-null is unequal.
    /// </summary>
    public static bool operator ==(PageFilter _set1, PageFilter _set2)
    {
        if ((object)_set1 != null)
            return _set1.IsEqualTo(_set2);

        return (object)_set2 == null;
    }

    public static bool operator !=(PageFilter _set1, PageFilter _set2)
    {
        return !(_set1 == _set2);
    }

    public long Offset;
    public long Limit;
    public string Title = string.Empty;
    public string Description = string.Empty;
    public string[] Tags = new string[0];
    public ItemSource[] Filters = new ItemSource[0];
    public DateTime Created = DateTime.MinValue;

    public PageFilter()
    {
    }

    /// <summary>
    /// Set once when the type initializes and shared by every instance's Key.
    /// </summary>
    public readonly static string Prefix = StringTable.bj(45115);
}
