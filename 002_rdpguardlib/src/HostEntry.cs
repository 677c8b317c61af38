/*
 * Represents one host rule as either an IP address range or a normalized domain name, with an
 * optional label and an optional validity window. Entries are built from a raw address string,
 * from an XML element through FromXml, or from JSON through the nested converter. NormalizeDomain
 * decides whether text that is not an IP address is kept as a domain, and MatchesRange only
 * matches entries without a domain. Equality compares the range, the domain without regard to
 * case, the label and both times, and the hash code combines the same fields.
 */
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Converters;

/// <summary>
/// The attribute sends every Json.NET serialization of HostEntry through the nested converter,
/// including each element of HostSnapshot.Entries.
/// </summary>
[JsonConverter(typeof(HostEntry.HostEntryConverter))]
internal sealed class HostEntry
{
    private class HostEntryConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            HostEntry set = (HostEntry)value;
            writer.WriteStartObject();

            writer.WritePropertyName("CIDRs");
            // Range and label are written as a two-element array under CIDRs, and ReadJson reads
            // them back by index 0 and 1, so this order must not change.
            serializer.Serialize(writer, new object[] { set.Range, set.Label });

            // Name, startTime and stopTime are left out when null, and the nullable casts in
            // ReadJson turn a missing property back into null.
            if (set.Domain != null)
            {
                writer.WritePropertyName("Name");
                writer.WriteValue(set.Domain);
            }

            if (set.ValidFrom != null)
            {
                writer.WritePropertyName("startTime");
                // Times are converted to UTC before they are written; ToUniversalTime treats a
                // DateTime of Unspecified kind as local time.
                writer.WriteValue(set.ValidFrom.Value.ToUniversalTime());
            }

            if (set.ValidUntil != null)
            {
                writer.WritePropertyName("stopTime");
                writer.WriteValue(set.ValidUntil.Value.ToUniversalTime());
            }

            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);
            var cidrsToken = jsonObject["CIDRs"];
            if (cidrsToken == null)
            {
                // If there is no CIDRs property, the value of the first property is used as the
                // array, whatever its name; an object with no properties makes First throw.
                cidrsToken = jsonObject.Properties().First().Value;
            }

            var cidrs = cidrsToken;

            var result = new HostEntry
            {
                Range = cidrs[0].ToObject<IpAddressRange>(),
                Label = (string)cidrs[1],
                Domain = (string)jsonObject["Name"],
            };

            // Timestamps are converted to UTC on read as well, so values read back compare
            // consistently in EqualsCore.
            result.ValidFrom = ((DateTime?)jsonObject["startTime"])?.ToUniversalTime();
            result.ValidUntil = ((DateTime?)jsonObject["stopTime"])?.ToUniversalTime();

            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(HostEntry).IsAssignableFrom(objectType);
        }
    }


    public string Label;
    public string Domain;

    public DateTime? ValidFrom;
    public DateTime? ValidUntil;
    /// <summary>
    /// An entry without ValidUntil never expires, and the end time itself counts as expired: with
    /// ValidUntil at 12:00, a call with 12:00 returns true.
    /// </summary>
    public bool IsExpiredAt(DateTime when)
    {
        return ValidUntil != null && ValidUntil <= when;
    }

    /// <summary>
    /// Uses the domain when there is one; otherwise it falls back to the text form of the range.
    /// </summary>
    public string DisplayName
    {
        get
        {
            var name = Domain;
            if (name == null)
                name = Range.ToRangeString();

            return name;
        }
    }

    /// <summary>
    /// An entry without a domain is applicable when its range is valid. An entry with a domain
    /// returns true only when bReportInvalidName is set, the range is invalid and the domain still
    /// normalizes. Every other case, including a null Range, returns false.
    /// </summary>
    public bool IsApplicable(bool bReportInvalidName)
    {
        if (Range != null)
        {
            if (Domain == null)
                return Range.IsValid;

            if (bReportInvalidName && !Range.IsValid)
                return NormalizeDomain(Domain) != null;

            return false;
        }
        return false;
    }

    /// <summary>
    /// Returns the lowercase ASCII form of a hostname produced by IdnMapping, or null when the text
    /// fails any check below; one trailing dot is removed first, so "Example.COM." becomes
    /// "example.com".
    /// </summary>
    public static string NormalizeDomain(string hostname)
    {
        if (string.IsNullOrWhiteSpace(hostname))
        {
            return null;
        }
        try
        {
            string str = hostname.Trim();
            if (str.EndsWith(".", StringComparison.Ordinal))
            {
                str = str.Substring(0, str.Length - 1);
            }
            IdnMapping idnMapping = new IdnMapping();
            string text = idnMapping.GetAscii(str).ToLowerInvariant();
            // 253 characters is the limit for a whole name, and names with a single label such as
            // "localhost" are rejected because they contain no dot.
            if (text.Length > 253 || !text.Contains("."))
            {
                return null;
            }
            var parts = text.Split('.');
            // Each label must be 1 to 63 characters of a-z, 0-9 or hyphen and may not start or end
            // with a hyphen; the empty label that ".." produces also fails here.
            if (parts.Any(p => p.Length == 0 || p.Length > 63 || p[0] == '-' || p[p.Length - 1] == '-'
                               || p.Any(c => !((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-'))))
            {
                return null;
            }
            var tld = parts.Last();
            return tld.Any(c => c >= 'a' && c <= 'z') ? text : null;
        }
        catch (ArgumentException ex)
        {
            // GetAscii throws ArgumentException for input it cannot map, and that is reported as
            // null like any other rejection.
            return null;
        }
    }

    /// <summary>
    /// Starts as IpAddressRange.Empty rather than null, so an entry made with the parameterless
    /// constructor still has a range to query.
    /// </summary>
    public IpAddressRange Range = IpAddressRange.Empty;

    public HostEntry()
    {
    }
    /// <summary>
    /// The address is tried as an IP range first, and it is normalized as a domain only when that
    /// parse is not valid, so Domain stays null for text that is neither. The comment is trimmed
    /// and stored as Label.
    /// </summary>
    public HostEntry(string address, string comment)
    {
        Range = IpAddressRange.Parse(address);
        Domain = Range.IsValid ? null : NormalizeDomain(address);
        this.Label = comment != null ? comment.Trim() : null;
    }

    /// <summary>
    /// Entries with a domain never match. Entries without one match a range that is equal to theirs
    /// or that Range.Includes reports.
    /// </summary>
    public bool MatchesRange(IpAddressRange other)
    {
        if (Domain == null)
        {
            return (other == Range) || Range.Includes(other);
        }

        return false;
    }
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Requires the exact type; because the class is sealed, this only rules out objects of
        // other types.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return EqualsCore((HostEntry)obj);
    }
    /// <summary>
    /// Runs the same field comparison as Equals through a typed parameter, and operator == calls
    /// it.
    /// </summary>
    public bool IsSameAs(HostEntry other)
    {
        if ((object)other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return EqualsCore(other);
    }
    private bool EqualsCore(HostEntry other)
    {
        // Domain is compared without regard to case but Label is compared with case. GetHashCode
        // hashes the two fields the same way, so equal entries get equal hashes.
        return Range == other.Range && string.Equals(Domain, other.Domain, StringComparison.OrdinalIgnoreCase) && string.Equals(Label, other.Label) && ValidFrom == other.ValidFrom && ValidUntil == other.ValidUntil;
    }
    public override int GetHashCode()
    {
        unchecked
        {
            // Starts from a fixed seed, then for each field multiplies by a fixed factor and XORs
            // in that field's hash; unchecked lets the multiplication wrap instead of throwing.
            int result = -2128831035;

            result = (result * 16777619) ^ ((object)Range == null ? 0 : Range.GetHashCode());
            result = (result * 16777619) ^ (Label == null ? 0 : Label.GetHashCode());
            result = (result * 16777619) ^ (Domain == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Domain));
            result = (result * 16777619) ^ ValidFrom.GetHashCode();
            result = (result * 16777619) ^ ValidUntil.GetHashCode();
            return result;
        }
    }

    /// <summary>
    /// The cast to object avoids recursing into this operator. Two nulls are equal, and a non-null
    /// left side delegates to IsSameAs, which returns false when the right side is null.
    /// </summary>
    public static bool operator ==(HostEntry _set1, HostEntry _set2)
    {
        if ((object)_set1 != null)
        {
            return _set1.IsSameAs(_set2);
        }

        return _set2 is null;
    }

    public static bool operator !=(HostEntry _set1, HostEntry _set2)
    {
        return !(_set1 == _set2);
    }

    /// <summary>
    /// Turns one XML element into an entry and returns null instead of throwing when the element
    /// cannot be used; the Comment child holds UTF-8 text encoded as Base64.
    /// </summary>
    public static HostEntry FromXml(string xmlString)
    {
        try
        {
            XmlElement xmlElement = SafeXmlDocument.FromXml(xmlString).DocumentRoot;
            var set = new HostEntry();
            if (xmlElement["Comment"] != null)
            {
                set.Label = Encoding.UTF8.GetString(Convert.FromBase64String(xmlElement["Comment"].InnerText));
            }
            // The address comes from the SubnetMask child, or from the CIDR child when SubnetMask
            // is absent.
            string subnetMask = ((xmlElement["SubnetMask"] ?? xmlElement["CIDR"])?.InnerText);

            // Text that contains a slash is treated as CIDR notation and parsed whole by
            // IpAddressRange.Parse.
            if (subnetMask.Contains("/"))
            {
                IpAddressRange range = IpAddressRange.Parse(subnetMask);

                if (range.IsValid)
                {
                    set.Range = range;
                    return set;
                }

                Logger.Trace($"Shouldn't get here: Was unable to Parse CIDRNameSet '{subnetMask}'. Will ignore it...");
                return null;
            }


            // Text without a slash must be a single IP address. If a NetMask child parses as an
            // address too, the two values become the arguments of the two-value IpAddressRange
            // constructor.
            if (IPAddress.TryParse(subnetMask, out IPAddress ipv))
            {
                var xmlracle = xmlElement["NetMask"];
                IPAddress netmask;
                if (IPAddress.TryParse(xmlracle?.InnerText, out netmask))
                {
                    var ip1 = IpAddressConverter.ConvertToUint128(ipv);
                    var ip2 = IpAddressConverter.ConvertToUint128(netmask);

                    if (ip1 > ip2)
                    {
                        Logger.Trace($"CIDR '{ipv}' has the netmask '{netmask}'. That's not cool! And so, this rule is ignored...");
                        return null;
                    }

                    set.Range = new IpAddressRange(ip1, ip2);
                    return set;
                }
                // When NetMask is missing or does not parse, the range is built from the address
                // alone.
                set.Range = new IpAddressRange(ipv);
                return set;
            }

            Logger.Trace($"Shouldn't get here: Was unable to Parse CIDRNameSet '{subnetMask}'. Will ignore it...");
            return null;
        }
        catch (Exception ex)
        {
            // Any exception, such as malformed XML or a bad Base64 comment, is logged together
            // with the input and turned into null.
            Logger.Trace($"Was unable to parse CIDR '{xmlString}' stopping with {ex}");
            return null;
        }
    }
}
