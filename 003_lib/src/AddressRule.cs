/*
 * Represents one address rule: an IP range, an optional normalized host name, a description and an
 * optional validity window, and converts it between forms. Rules come in from XML through FromXml,
 * from a string-keyed map through FromDictionary, or from JSON through the nested converter. They
 * go out through ToDictionary and the same converter. The constructor and IsValid both run
 * NormalizeHostName, which uses the nested HostNameValidator's cached delegates to check each
 * label. Equality, hashing and the operators all compare the same five fields, with host names
 * compared without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonConverter(typeof(AddressRuleConverter))]
internal sealed class AddressRule
{
  /// <summary>
  /// Starts as IpRange.Empty, not null, so a rule built with the parameterless constructor already
  /// has a range before any reader fills it in.
  /// </summary>
  public IpRange Address = IpRange.Empty;
  public string Description;
  public string HostName;
  public DateTime? ValidFrom;
  public DateTime? ValidTo;

  public AddressRule()
  {
  }

  public AddressRule(string address, string description)
  {
    Address = IpRange.Parse(address);
    HostName = Address.IsInverted ? null : NormalizeHostName(address);
    Description = description != null ? description.Trim() : null;
  }

  /// <summary>
  /// Shows the kept host name when there is one, otherwise the range text.
  /// </summary>
  public string DisplayTarget => HostName ?? Address.ToRangeString();

  /// <summary>
  /// With a host name set, the rule is valid only when the caller asks for host checking, the range
  /// is not inverted and the stored name still normalizes. Without a host name, validity is
  /// whatever IsInverted reports.
  /// </summary>
  public bool IsValid(bool checkHostName)
  {
    if (null == Address)
      return false;

    if (HostName != null)
      return checkHostName && !Address.IsInverted && NormalizeHostName(HostName) != null;

    return Address.IsInverted;
  }

  /// <summary>
  /// Returns the lowercase ASCII form of a host name, or null when it fails any rule. IdnMapping
  /// turns Unicode labels into their ASCII form and throws ArgumentException on bad input, which
  /// the catch turns into null.
  /// </summary>
  public static string NormalizeHostName(string value)
  {
    if (string.IsNullOrWhiteSpace(value))
      return null;

    try
    {
      string name = value.Trim();
      // Domain name can end with a trailing dot. Validating against this would
      // be a hassle, so we'll pretend that the trailing dot doesn't exist.
      if (name.EndsWith(ResourceStrings.Lookup(57813), StringComparison.Ordinal))
      {
        name = name.Substring(0, name.Length - 1);
      }
      string ascii = new IdnMapping().GetAscii(name).ToLowerInvariant();
      // MAX_LENGTH=253 is present on both, RFC-2181 and RFC-1035!
      if (
          (ascii.Length > 253) ||
          (!ascii.Contains(ResourceStrings.Lookup(57813))))
      {
        // A name longer than 253 characters, or one that lacks the separator string anywhere, is
        // rejected.
        return null;
      }
      string[] labels = ascii.Split(new[] { '.' });
      // LabelCheck returns true for a broken label, so any hit rejects the whole name; for a..b
      // the empty middle label is enough.
      if (
          labels.Any(
              HostNameValidator.LabelCheck ?? (
              HostNameValidator.LabelCheck = new Func<string, bool>(HostNameValidator.Instance.IsValidLabel))))
      {
        return null;
      }
      // The last label must hold at least one lowercase letter, so com passes and 1 fails.
      string tld = labels.Last();
      // TLD must not be numeric!
      return tld.Any(
              HostNameValidator.LetterCheck ?? (
              HostNameValidator.LetterCheck = new Func<char, bool>(HostNameValidator.Instance.IsLowerLetter))) ? ascii : null;
    }
    catch (ArgumentException)
    {
      return null;
    }
  }

  public override bool Equals(object obj)
  {
    if (obj == null)
      return false;

    if (ReferenceEquals(this, obj))
      return true;

    if (obj.GetType() != GetType())
    {
      return false;
    }

    return HasSameValues((AddressRule)obj);
  }

  public bool IsEqualTo(AddressRule other)
  {
    if ((object)other == null)
      return false;

    return ReferenceEquals(this, other) || HasSameValues(other);
  }

  private bool HasSameValues(AddressRule other)
  {
    // Address uses IpRange's == operator, host names ignore case and descriptions must match
    // exactly. The two dates are compared only after those three match.
    if ((Address == other.Address) &&
        string.Equals(HostName, other.HostName, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(Description, other.Description))
    {
      if (ValidFrom == other.ValidFrom)
      {
        DateTime? otherValidTo = other.ValidTo;
        DateTime? validTo = ValidTo;

        return validTo == otherValidTo;
      }
    }

    return false;
  }

  /// <summary>
  /// FNV-style mix using the prime 16777619: the seed is the offset basis times the prime, then
  /// each field is XORed in and multiplied by the prime. HostName is hashed case-insensitively so
  /// rules that HasSameValues treats as equal also get the same hash.
  /// </summary>
  public override int GetHashCode()
  {
    int r = unchecked(-2128831035 * 16777619);
    r = (r ^ ((object)Address == null ? 0 : Address.GetHashCode())) * 16777619;
    r = (r ^ (Description == null ? 0 : Description.GetHashCode())) * 16777619;
    r = (r ^ (HostName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(HostName))) * 16777619;
    r = (r ^ ValidFrom.GetHashCode()) * 16777619;
    r = r ^ ValidTo.GetHashCode();
    return r;
  }

  /// <summary>
  /// A non-null left side delegates to IsEqualTo, which already returns false for a null right
  /// side. When the left side is null, the result is true only if the right side is null too.
  /// </summary>
  public static bool operator ==(AddressRule _set1, AddressRule _set2)
  {
    // If one is null, but not both, return false.
    if ((object)_set1 != null)
      return _set1.IsEqualTo(_set2);

    return (object)_set2 == null;
  }

  public static bool operator !=(AddressRule _set1, AddressRule _set2)
  {
    return !(_set1 == _set2);
  }

  /// <summary>
  /// Builds a rule from an XML fragment. Any parse or format failure is logged to the console and
  /// yields null instead of throwing.
  /// </summary>
  public static AddressRule FromXml(string xml)
  {
    try
    {
      var root = (SafeXmlDocument.Parse(xml)).RootElement;
      var rule = new AddressRule();

      if (root[ResourceStrings.Lookup(57951)] != null)
      {
        // The description is stored as base64 of UTF-8 bytes.
        rule.Description = Encoding.UTF8.GetString(Convert.FromBase64String(root[ResourceStrings.Lookup(57951)].InnerText));
      }

      // The address text comes from whichever of two elements exists first. If neither exists,
      // account is null and Contains throws, which the outer catch logs before returning null.
      string account = (root[ResourceStrings.Lookup(57937)] ?? root[ResourceStrings.Lookup(57934)])?.InnerText;
      // Text holding the marker string is a pattern: the marker is replaced by two different
      // strings to get the first and last address. The rule is then returned at once, without
      // reading the separate last-address element.
      if (account.Contains(ResourceStrings.Lookup(59387)))
      {
        if (IPAddress.TryParse(account.Replace(ResourceStrings.Lookup(59387), ResourceStrings.Lookup(59376)), out var rangeStart) &&
            IPAddress.TryParse(account.Replace(ResourceStrings.Lookup(59387), ResourceStrings.Lookup(59378)), out var rangeEnd))
        {
          rule.Address = new IpRange(rangeStart, rangeEnd);
          return rule;
        }

        ConsoleLineWriter.WriteLine(ResourceStrings.Lookup(59374) + account);
        return null;
      }

      // A plain address may be paired with an optional last address. Without a readable last
      // address, the rule covers only the single address.
      if (IPAddress.TryParse(account, out var first))
      {
        string lastText = (root[ResourceStrings.Lookup(59452)])?.InnerText;
        if (IPAddress.TryParse(lastText, out var last))
        {
          // Converts two IP addresses into an IP range (from first to last)
          IpNumber firstNumber = IpAddressConverter.ToIpNumber(first);
          IpNumber lastNumber = IpAddressConverter.ToIpNumber(last);

          if (firstNumber > lastNumber)
          {
            ConsoleLineWriter.WriteLine(string.Format(
              ResourceStrings.Lookup(59455),
              first,
              last));
            return null;
          }

          rule.Address = new IpRange(firstNumber, lastNumber);
        }
        else
        {
          rule.Address = new IpRange(first);
        }

        return rule;
      }

      ConsoleLineWriter.WriteLine(ResourceStrings.Lookup(59374) + account);
      return null;
    }
    catch (Exception ex)
    {
      ConsoleLineWriter.WriteLine(string.Format(
        ResourceStrings.Lookup(59494),
        xml,
        ex));
    }

    return null;
  }

  /// <summary>
  /// Dates are written in UTC using the format string, and an unset date becomes an empty string
  /// rather than a missing key. As a result, both validity keys are present whenever
  /// includeValidity is true.
  /// </summary>
  public Dictionary<string, object> ToDictionary(bool includeValidity = false)
  {
    Dictionary<string, object> result = new Dictionary<string, object>
    {
      { ResourceStrings.Lookup(59590), DisplayTarget },
      { ResourceStrings.Lookup(59709), Description }
    };
    if (includeValidity)
    {
      result[ResourceStrings.Lookup(59701)] = ValidFrom?.ToUniversalTime().ToString(ResourceStrings.Lookup(59688),
          CultureInfo.InvariantCulture) ?? string.Empty;

      result[ResourceStrings.Lookup(59690)] = ValidTo?.ToUniversalTime().ToString(ResourceStrings.Lookup(59688),
          CultureInfo.InvariantCulture) ?? string.Empty;
    }

    return result;
  }

  /// <summary>
  /// The address and description keys must exist and hold strings, or the indexer or the cast
  /// throws; the date keys are optional. The constructor derives HostName again from the address
  /// text.
  /// </summary>
  public static AddressRule FromDictionary(Dictionary<string, object> values)
  {
    return new AddressRule((string)values[ResourceStrings.Lookup(59712)], (string)values[ResourceStrings.Lookup(59838)])
    {
      ValidFrom = ReadDate(values, ResourceStrings.Lookup(59892)),
      ValidTo = ReadDate(values, ResourceStrings.Lookup(59887))
    };
  }

  /// <summary>
  /// Returns null for a missing, null or blank value. A DateTime is converted to UTC, and text is
  /// parsed with the invariant culture and RoundtripKind so any stated UTC marker or offset is
  /// honoured before the final conversion.
  /// </summary>
  private static DateTime? ReadDate(Dictionary<string, object> values, string key)
  {
    if (!values.TryGetValue(key, out object value) ||
        value == null ||
        string.IsNullOrWhiteSpace(value.ToString()))
    {
      return null;
    }

    if (value is DateTime date)
      return date.ToUniversalTime();

    return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
  }

  /// <summary>
  /// Writes the range and description together as a two-element array under one property, then adds
  /// the host name and dates only when they are set.
  /// </summary>
  private class AddressRuleConverter : JsonConverter
  {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      AddressRule rule = (AddressRule)value;
      writer.WriteStartObject();
      // Json.NET can't deal with serializing our custom type as key!
      writer.WritePropertyName(ResourceStrings.Lookup(62922));
      serializer.Serialize(writer, new object[]
      {
        rule.Address,
        rule.Description
      });

      if (rule.HostName != null)
      {
        writer.WritePropertyName(ResourceStrings.Lookup(62918));
        writer.WriteValue(rule.HostName);
      }
      if (rule.ValidFrom != null)
      {
        writer.WritePropertyName(ResourceStrings.Lookup(63861));
        writer.WriteValue(rule.ValidFrom.Value.ToUniversalTime());
      }
      if (rule.ValidTo != null)
      {
        writer.WritePropertyName(ResourceStrings.Lookup(63848));
        writer.WriteValue(rule.ValidTo.Value.ToUniversalTime());
      }
      writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      JObject json = JObject.Load(reader);
      // Reads the pair from its named property or, failing that, from the first property of the
      // object; an empty object makes First throw.
      JToken subnet = json[ResourceStrings.Lookup(63824)] ?? json.Properties().First().Value;
      var rule = new AddressRule
      {
        Address = subnet[0].ToObject<IpRange>(),
        Description = (string)subnet[1],
        HostName = (string)json[ResourceStrings.Lookup(63826)]
      };
      // Dates are normalized to UTC on read, just as on write.
      rule.ValidFrom = ((DateTime?)json[ResourceStrings.Lookup(63808)])?.ToUniversalTime();
      rule.ValidTo = ((DateTime?)json[ResourceStrings.Lookup(63926)])?.ToUniversalTime();

      return rule;
    }

    /// <summary>
    /// Accepts AddressRule and any type assignable to it.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
      return typeof(AddressRule).IsAssignableFrom(objectType);
    }
  }

  /// <summary>
  /// Holds the character and label rules for NormalizeHostName; its delegates are created on first
  /// use and cached in static fields.
  /// </summary>
  private sealed class HostNameValidator
  {
    public static readonly HostNameValidator Instance = new HostNameValidator();
    public static Func<char, bool> CharCheck;
    public static Func<string, bool> LabelCheck;
    public static Func<char, bool> LetterCheck;

    /// <summary>
    /// Returns true when a label breaks a rule: it is empty, starts or ends with a hyphen, is
    /// longer than 63 characters, or holds a character outside a-z, 0-9 and hyphen. For example,
    /// -ab returns true and ab-c returns false.
    /// </summary>
    internal bool IsValidLabel(string label)
    {
      if (label.Length == 0)
        return true;
      if ('-' == label[0])
        return true;
      if (label.Length > 63)
        return true;
      if ('-' == label[label.Length - 1])
        return true;
      return label.Any(CharCheck ?? (CharCheck = Instance.IsValidHostChar));
    }

    /// <summary>
    /// Returns true for a disallowed character. Uppercase letters count as disallowed here because
    /// the name has already been lowercased.
    /// </summary>
    internal bool IsValidHostChar(char value)
    {
      if (value >= 'a' && value <= 'z')
        return false;
      if (value >= '0' && value <= '9')
        return false;
      return '-' != value;
    }

    internal bool IsLowerLetter(char value)
    {
      return value >= 'a' && value <= 'z';
    }
  }
}
