/*
 * Holds a set of search criteria and converts it between several forms: a dictionary serialized to
 * JSON, a JSON object read back, an XML string read element by element, and a text rendering built
 * from format strings. Parse picks JSON or XML by the first character and hands the text to
 * FromJson or DeserializeXml. Zero counts, empty strings and collections, and DateTime.MinValue
 * count as unset and are left out when writing. Equality and the hash code use only the five
 * scalar fields, so Tags and Filters never affect ==, Equals or GetHashCode.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Text;
using System.Linq;

public class SearchCriteria
{
    public static readonly string KeyPrefix = ResourceStringTable.GetString(16568);

    public string Title = String.Empty;

    public string Author = String.Empty;

    /// <summary>
    /// Starts as an empty array rather than null, so the IsNullOrEmpty checks in the writers skip
    /// it until it is filled.
    /// </summary>
    public string[] Tags = new string[0];

    public QueryFilter[] Filters = new QueryFilter[0];

    /// <summary>
    /// A value of zero or below counts as unset, and neither ToDictionary nor ToDisplayString
    /// writes it; a MaxCount of -1 is dropped the same way.
    /// </summary>
    public long MinCount;

    public long MaxCount;

    /// <summary>
    /// Depends only on Title; with an empty Title the key is just KeyPrefix.
    /// </summary>
    public string Key
    {
        get
        {
            return KeyPrefix + Title;
        }
    }

    /// <summary>
    /// MinValue marks the timestamp as unset; any other value is written as the long from ToBinary
    /// and read back with FromBinary.
    /// </summary>
    public DateTime Timestamp = DateTime.MinValue;

    /// <summary>
    /// Convert to JSon object.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, object> ToDictionary()
    {
        // An entry is added only when its field holds a non-default value, so a fresh
        // SearchCriteria yields an empty dictionary, which serializes to "{}".
        System.Collections.Generic.Dictionary<string, object> result =
            new System.Collections.Generic.Dictionary<string, object>();

        if (!String.IsNullOrEmpty(this.Title))
        {
            result.Add(ResourceStringTable.GetString(20367), this.Title);
        }

        if (!String.IsNullOrEmpty(this.Author))
        {
            result.Add(ResourceStringTable.GetString(20338), this.Author);
        }

        if (!CollectionExtensions.IsNullOrEmpty(this.Tags))
        {
            result.Add(ResourceStringTable.GetString(20341), this.Tags);
        }

        if (!CollectionExtensions.IsNullOrEmpty(this.Filters))
        {
            result.Add(ResourceStringTable.GetString(20344), this.Filters);
        }

        if (this.MinCount > 0)
        {
            result.Add(ResourceStringTable.GetString(20348), this.MinCount);
        }

        if (this.MaxCount > 0)
        {
            result.Add(ResourceStringTable.GetString(20351), this.MaxCount);
        }

        if (this.Timestamp != DateTime.MinValue)
        {
            // Stored as the ToBinary long rather than as a date text, which keeps the DateTimeKind
            // along with the ticks.
            result.Add(ResourceStringTable.GetString(20322), this.Timestamp.ToBinary());
        }

        return result;
    }

    /// <summary>
    /// Parse json-object
    /// </summary>
    public static SearchCriteria FromJson(JObject json)
    {
        // Starts from the field defaults, so any key missing from the JSON leaves its field at the
        // empty string, empty array, zero or DateTime.MinValue.
        SearchCriteria result = new SearchCriteria();
        JToken titleToken;
        if (json.TryGetValue(ResourceStringTable.GetString(20326), out titleToken))
        {
            result.Title = titleToken.ToString();
        }

        JToken authorToken;
        if (json.TryGetValue(ResourceStringTable.GetString(20329), out authorToken))
        {
            result.Author = authorToken.ToString();
        }

        JToken tagsToken;
        if (json.TryGetValue(ResourceStringTable.GetString(20332), out tagsToken))
        {
            // Enumerates the token's children and turns each one into text, so an array of numbers
            // becomes an array of their string forms.
            result.Tags = tagsToken.Select(item => item.ToString()).ToArray();
        }

        JToken filtersToken;
        if (json.TryGetValue(ResourceStringTable.GetString(20335), out filtersToken))
        {
            result.Filters = filtersToken.ToObject<QueryFilter[]>();
        }

        JToken minCountToken;
        if (json.TryGetValue(ResourceStringTable.GetString(20307), out minCountToken))
        {
            // The explicit JToken cast converts the value to long and throws if the token cannot
            // be converted.
            result.MinCount = (long)minCountToken;
        }

        JToken maxCountToken;
        if (json.TryGetValue(ResourceStringTable.GetString(20310), out maxCountToken))
        {
            result.MaxCount = (long)maxCountToken;
        }

        JToken timestampToken;
        if (json.TryGetValue(ResourceStringTable.GetString(20313), out timestampToken))
        {
            // Expects a ToBinary long, the form that ToDictionary writes for Timestamp.
            result.Timestamp = DateTime.FromBinary((long)timestampToken);
        }

        return result;
    }

    /// <summary>
    /// Convert members to Json
    /// </summary>
    public string ToJsonString()
    {
        // Serializes only the entries that ToDictionary chose, not the fields themselves, so unset
        // fields are absent from the JSON.
        return (JsonConvert.SerializeObject(this.ToDictionary()));
    }

    /// <summary>
    /// Convert to XML
    /// </summary>
    public string ToDisplayString()
    {

        StringBuilder builder = new StringBuilder();
        // An opening string comes first; each set field then passes its label and value through
        // one shared format string; a closing string is appended at the end.
        builder.Append(ResourceStringTable.GetString(20317));

        if (!String.IsNullOrEmpty(this.Title))
        {
            builder.AppendFormat(ResourceStringTable.GetString(20290), ResourceStringTable.GetString(20273), this.Title);
        }

        if (!String.IsNullOrEmpty(this.Author))
        {
            builder.AppendFormat(ResourceStringTable.GetString(20290), ResourceStringTable.GetString(20276), this.Author);
        }

        if (!CollectionExtensions.IsNullOrEmpty(this.Tags))
        {
            // The tags are joined into a single value, using a separator from the table, before
            // they are formatted.
            builder.AppendFormat(ResourceStringTable.GetString(20290), ResourceStringTable.GetString(20279), String.Join(ResourceStringTable.GetString(20282), this.Tags));
        }

        if (this.MinCount > 0)
        {
            builder.AppendFormat(ResourceStringTable.GetString(20290), ResourceStringTable.GetString(20284), this.MinCount);
        }

        if (this.MaxCount > 0)
        {
            builder.AppendFormat(ResourceStringTable.GetString(20290), ResourceStringTable.GetString(20287), this.MaxCount);
        }

        if (this.Timestamp != DateTime.MinValue)
        {
            // The timestamp is shown as its ToBinary number, not as a readable date.
            builder.AppendFormat(ResourceStringTable.GetString(20290), ResourceStringTable.GetString(20258), this.Timestamp.ToBinary());
        }

        builder.Append(ResourceStringTable.GetString(20262));
        return builder.ToString();
    }

    public static SearchCriteria Parse(string text)
    {
        // Null and empty text both throw here, so the text[0] reads below always have a character
        // to look at.
        if (String.IsNullOrEmpty(text))
        {
            throw new ArgumentNullException(ResourceStringTable.GetString(20268));
        }

        // Only the very first character decides the format, and no whitespace is trimmed. For
        // example, " {\"a\":1}" starts with a space, falls past both checks and throws
        // NotSupportedException.
        if ('{' == text[0])
        {
            return FromJson(Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(text));
        }

        if ('<' == text[0])
        {
            return DeserializeXml(text);
        }

        // The whole input text is appended to the exception message.
        throw new NotSupportedException(ResourceStringTable.GetString(20230) + text);
    }

    /// <Summary>
    /// Convert Xml to SearchCriteria.
    /// </Summary>
    public static SearchCriteria DeserializeXml(string _xml)
    {
        SearchCriteria result = new SearchCriteria();

        try
        {
            // Each value is taken from the first direct child element of the root with the given
            // name. An element that is missing leaves its field at the default.
            XmlElement _root = XmlLoader.FromXml(_xml).Root;
            XmlElement _setName = _root[ResourceStringTable.GetString(16609)];
            if (_setName != null)
            {
                result.Title = _setName.InnerText;
            }

            XmlElement _setDesc = _root[ResourceStringTable.GetString(16612)];
            if (_setDesc != null)
            {
                result.Author = _setDesc.InnerText;
            }

            XmlElement _members = _root[ResourceStringTable.GetString(16615)];
            if (_members != null)
            {
                // The element text is split on commas into the Tags array.
                result.Tags = StringExtensions.SplitCommas(_members.InnerText);
            }

            XmlElement _tA = _root[ResourceStringTable.GetString(16618)];
            if (_tA != null)
            {
                // Parsed with int.Parse, so a count outside the Int32 range, such as 5000000000,
                // throws OverflowException and is handled by the catch below.
                result.MinCount = int.Parse(_tA.InnerText);
            }

            XmlElement _aA = _root[ResourceStringTable.GetString(16621)];
            if (_aA != null)
            {
                result.MaxCount = int.Parse(_aA.InnerText);
            }

            XmlElement _timestamp = _root[ResourceStringTable.GetString(16592)];
            if (_timestamp != null)
            {
                result.Timestamp = DateTime.FromBinary(long.Parse(_timestamp.InnerText));
            }
        }
        catch (Exception _ex)
        {
            // Load and parse failures are reported through ConsoleOutput.ThrowError, with both the
            // exception and the input XML. If that call returns, result keeps the fields that were
            // read before the failure.
            ConsoleOutput.ThrowError(string.Format(ResourceStringTable.GetString(16596), _ex, _xml));
        }

        return result;
    }

    public override Boolean Equals(Object _v2)
    {
        // The runtime types must match exactly, so an instance of a derived class never equals a
        // base instance here, even with the same values.
        if (_v2 is null || _v2.GetType() != this.GetType())
        {
            return false;
        }

        if (Object.ReferenceEquals(this, _v2))
        {
            return true;
        }

        return this.HasSameValues((SearchCriteria)_v2);
    }

    /// <summary>
    /// Unlike Equals, this takes a typed argument and skips the runtime-type check, so a derived
    /// instance with the same values counts as equal.
    /// </summary>
    public bool IsEqualTo(SearchCriteria other)
    {
        if (other is null)
        {
            return false;
        }

        if (Object.ReferenceEquals(this, other))
        {
            return true;
        }

        return this.HasSameValues(other);
    }

    /// <summary>
    /// Compares Title and Author with ordinal string equality, and compares the two counts and
    /// Timestamp by value. DateTime.Equals compares ticks only, so equal ticks with a different
    /// Kind still match. Tags and Filters are not compared.
    /// </summary>
    private bool HasSameValues(SearchCriteria other)
    {
        return string.Equals(Title, other.Title) && string.Equals(Author, other.Author) && MinCount == other.MinCount && MaxCount == other.MaxCount && DateTime.Equals(this.Timestamp, other.Timestamp);
    }

    public override int GetHashCode()
    {
        // Mixes in the same five fields that HasSameValues compares, so equal objects get equal
        // hashes. At each step the running value is multiplied by the prime and XORed with the
        // next field's hash.
        const int _fnvOffsetBasis = unchecked((int)2166136261);
        const int _fnvPrime32 = unchecked(16777619);

        return
            (
                (
                    (
                        (
                            (
                                (
                                    unchecked(_fnvOffsetBasis * _fnvPrime32) ^ (Title != null ? Title.GetHashCode() : 0)
                                ) * _fnvPrime32 ^ (Author != null ? Author.GetHashCode() : 0)
                            ) * _fnvPrime32 ^ (MinCount != null ? MinCount.GetHashCode() : 0)
                        ) * _fnvPrime32 ^ (MaxCount != null ? MaxCount.GetHashCode() : 0)
                    ) * _fnvPrime32 ^ (this.Timestamp != null ? this.Timestamp.GetHashCode() : 0)
                )
            );
    }

    /// <summary>
    /// Two nulls are equal, and a null and a non-null are not; otherwise IsEqualTo decides.
    /// </summary>
    public static bool operator ==(SearchCriteria _set1, SearchCriteria _set2)
    {
        if (!(_set1 is null))
        {
            return _set1.IsEqualTo(_set2);
        }

        return _set2 is null;
    }

    public static bool operator !=(SearchCriteria _set1, SearchCriteria _set2)
    {
        return !(_set1 == _set2);
    }
}
