/*
 * Holds a geographic IP filtering configuration and converts it to and from JSON through a nested
 * Newtonsoft converter, which the class attribute makes every JsonConvert call use. ToBase64 and
 * FromBase64 wrap that JSON in UTF-8 and Base64 so the whole configuration travels as one string.
 * RemoveExpired prunes the time-limited host entries, and BuildSummary renders a comma-separated
 * key:value text whose content depends on Enabled and Mode.
 */
using System;
using System.Linq;
using System.Text;
using rdpguard.lib;
using Newtonsoft.Json;

[JsonConverter(typeof(GeoIpConfig.GeoIpConfigConverter))]
internal sealed partial class GeoIpConfig
{
  private class GeoIpConfigConverter : JsonConverter
  {
    /// <summary>
    /// Writes all fields into one JSON object: the two enums go out as their integer values,
    /// Countries as the dictionaries each element's ToDictionary returns, and the three filter
    /// rules through the serializer's normal handling.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      var config = (GeoIpConfig)value;
      writer.WriteStartObject();
      writer.WritePropertyName("Active");
      writer.WriteValue(config.Enabled);
      writer.WritePropertyName("GeoIPMode");
      serializer.Serialize(writer, (int)config.Mode);
      writer.WritePropertyName("GeoIPDBVersion");
      serializer.Serialize(writer, (int)config.DbVersion);
      writer.WritePropertyName("DynDnsAdvertising");
      writer.WriteValue(config.ReportEnabled);
      writer.WritePropertyName("DetectPortScanners");
      serializer.Serialize(writer, config.Notify);
      writer.WritePropertyName("Networks");
      // The Select is lazy and is enumerated only here, while the serializer writes the array.
      serializer.Serialize(writer, config.Countries.Select(n => n.ToDictionary()));
      writer.WritePropertyName(StringTable.Get(21136));
      serializer.Serialize(writer, config.TimedEntries);
      writer.WritePropertyName("AllowedPublicNetworks");
      serializer.Serialize(writer, config.PrimaryRule);
      writer.WritePropertyName("AllowedLocalNetworks");
      serializer.Serialize(writer, config.SecondaryRule);
      writer.WritePropertyName("AllowedDynDnsNetworks");
      serializer.Serialize(writer, config.TertiaryRule);
      writer.WritePropertyName(StringTable.Get(21139));
      serializer.Serialize(writer, config.NotifyDenied);
      writer.WritePropertyName(StringTable.Get(21090));
      serializer.Serialize(writer, config.LogRejected);
      writer.WritePropertyName("PortScanningIgnoreVia");
      serializer.Serialize(writer, config.LogBlocked);
      writer.WritePropertyName("PortScanningIgnoreDyn");
      serializer.Serialize(writer, config.LogAllowed);
      writer.WriteEndObject();
    }

    /// <summary>
    /// Starts from a fresh default config and overwrites only the keys that are present, so a
    /// missing key keeps the field initializer's value. A key holding the wrong token type makes
    /// its explicit cast throw, and the int-to-enum casts accept values that are not named members.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      var obj = Newtonsoft.Json.Linq.JObject.Load(reader);
      var config = new GeoIpConfig();
      if (obj.TryGetValue("Active", out var active)) config.Enabled = (bool)active;
      if (obj.TryGetValue("GeoIPMode", out var geoipMode)) config.Mode = (GeoIPMode)(int)geoipMode;
      if (obj.TryGetValue("GeoIPDBVersion", out var geoipDBVersion)) config.DbVersion = (GeoIPDBVersion)(int)geoipDBVersion;
      if (obj.TryGetValue("DynDnsAdvertising", out var dynDnsAdvertising)) config.ReportEnabled = (bool)dynDnsAdvertising;
      if (obj.TryGetValue("DetectPortScanners", out var detectPortScanners)) config.Notify = (bool)detectPortScanners;
      // Each array element is turned into a PageFilter by PageFilter.FromJson, keeping the array
      // order.
      if (obj.TryGetValue("Networks", out var networks)) config.Countries = networks.ToObject<Newtonsoft.Json.Linq.JObject[]>().Select(PageFilter.FromJson).ToArray();
      if (obj.TryGetValue(StringTable.Get(21264), out var timedEntries)) config.TimedEntries = timedEntries.ToObject<HostEntry[]>();
      if (obj.TryGetValue("AllowedPublicNetworks", out var allowedPublicNetworks)) config.PrimaryRule = allowedPublicNetworks.ToObject<IPFilterConfig>();
      if (obj.TryGetValue("AllowedLocalNetworks", out var allowedLocalNetworks)) config.SecondaryRule = allowedLocalNetworks.ToObject<IPFilterConfig>();
      if (obj.TryGetValue("AllowedDynDnsNetworks", out var allowedDynDnsNetworks)) config.TertiaryRule = allowedDynDnsNetworks.ToObject<IPFilterConfig>();
      if (obj.TryGetValue(StringTable.Get(20779), out var notifyDenied)) config.NotifyDenied = (bool)notifyDenied;
      if (obj.TryGetValue(StringTable.Get(20860), out var logRejected)) config.LogRejected = (bool)logRejected;
      if (obj.TryGetValue("PortScanningIgnoreVia", out var portScanningIgnoreVia)) config.LogBlocked = (bool)portScanningIgnoreVia;
      if (obj.TryGetValue("PortScanningIgnoreDyn", out var portScanningIgnoreDyn)) config.LogAllowed = (bool)portScanningIgnoreDyn;
      return config;
    }

    public override bool CanConvert(Type objectType)
    {
      // Also matches subtypes, but the class is sealed, so only GeoIpConfig itself qualifies.
      return typeof(GeoIpConfig).IsAssignableFrom(objectType);
    }
  }

  public bool Enabled;
  public GeoIPMode Mode;
  public GeoIPDBVersion DbVersion;
  public bool Notify;
  public bool LogBlocked;
  public bool LogAllowed;
  /// <summary>
  /// These initializers are the values a new config has and the ones ReadJson and an empty
  /// FromBase64 input fall back on.
  /// </summary>
  public bool ReportEnabled = true;
  public PageFilter[] Countries = new PageFilter[0];
  public HostEntry[] TimedEntries = new HostEntry[0];
  public IPFilterConfig PrimaryRule = new IPFilterConfig();
  public IPFilterConfig SecondaryRule = new IPFilterConfig();
  public IPFilterConfig TertiaryRule = new IPFilterConfig();
  public bool NotifyDenied = true;
  public bool LogRejected = true;

  public bool AllowOnly
  {
    get { return Enabled && GeoIPMode.Allow == Mode; }
  }

  /// <summary>
  /// default(GeoIPMode) is the member whose value is zero; this also needs at least one entry in
  /// Countries.
  /// </summary>
  public bool HasRules
  {
    get { return Enabled && default(GeoIPMode) == Mode && Countries.Any(); }
  }

  /// <summary>
  /// Returns how many entries were dropped. The first check means that when nothing has expired,
  /// TimedEntries keeps the same array instance. For example, 5 entries with 2 expired leave 3 and
  /// return 2.
  /// </summary>
  public int RemoveExpired(DateTime now)
  {
    if (false == TimedEntries.Any(n => n.IsExpiredAt(now)))
      return 0;

    var activeEntries = TimedEntries.Where(n => !n.IsExpiredAt(now)).ToArray();
    var removedIn = TimedEntries.Length - activeEntries.Length;
    TimedEntries = activeEntries;

    return removedIn;
  }

  /// <summary>
  /// Serializing this object runs through GeoIpConfigConverter because of the class attribute.
  /// </summary>
  public string ToBase64()
  {
    return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this)));
  }

  /// <summary>
  /// Null or empty input gives a default config; text that is not valid Base64 makes
  /// Convert.FromBase64String throw FormatException.
  /// </summary>
  public static GeoIpConfig FromBase64(string data)
  {
    return string.IsNullOrEmpty(data)
               ? new GeoIpConfig()
               : JsonConvert.DeserializeObject<GeoIpConfig>(Encoding.UTF8.GetString(Convert.FromBase64String(data)));
  }

  /// <summary>
  /// When Enabled is false, only the Active part is written. Booleans are formatted by
  /// string.Format, which gives "True" or "False".
  /// </summary>
  public string BuildSummary()
  {
    var sb = new StringBuilder();

    sb.Append(string.Format("\"Active\":{0}", Enabled));
    if (Enabled)
    {
      sb.Append(",\"GeoIPMode\":" + GeoIPModeLabels.Labels[Mode] + "");
      sb.Append(",\"GeoIPDBVersion\":" + GeoIPDBVersionLabels.Labels[DbVersion] + "");
      // The text placed before the country list depends on whether Mode has the zero value.
      var countriesPrefix = default(GeoIPMode) == Mode ? StringTable.Get(22498) : StringTable.Get(22493);
      sb.Append(countriesPrefix + StringTable.Get(22505) + string.Join(",", Countries.Select(n => n.Name)) + "");
      // The zero-value mode shows PrimaryRule, while Allow shows the DynDns, timed-entry,
      // Secondary and Tertiary parts. Any other mode adds nothing after the country list.
      if (default(GeoIPMode) == Mode)
        AppendRule(sb, StringTable.Get(21542), PrimaryRule);

      if (GeoIPMode.Allow == Mode)
      {
        sb.Append(string.Format(",\"DynDnsAdvertising\":{0}", ReportEnabled));
        // The timed ranges are added only when at least one entry exists.
        if (TimedEntries.Any())
          sb.Append(StringTable.Get(21685) + string.Join<IpAddressRange>(StringTable.Get(21710), TimedEntries.Select(n => n.Range)) + "");

        AppendRule(sb, ",\"AllowedLocalNetworks\":", SecondaryRule);
        AppendRule(sb, StringTable.Get(21542), TertiaryRule);

        sb.Append(string.Format(StringTable.Get(21755), NotifyDenied));
        sb.Append(string.Format(StringTable.Get(21765), LogRejected));
        sb.Append(string.Format(",\"PortScanningIgnoreVia\":{0}", LogBlocked));
        sb.Append(string.Format(",\"PortScanningIgnoreDyn\":{0}", LogAllowed));
      }
    }
    return sb.ToString();
  }

  /// <summary>
  /// Always writes the rule's mode label. For any mode other than the zero value, it also appends
  /// the ValuesV6 numbers joined by commas and a closing bracket.
  /// </summary>
  private static void AppendRule(StringBuilder sb, string prefix, IPFilterConfig rule)
  {
    sb.Append(prefix + IPFilterModeLabels.Labels[rule.Mode]);
    if (default(IPFilterMode) != rule.Mode)
      sb.Append(StringTable.Get(21616) + string.Join<ushort>(",", rule.ValuesV6) + "]");
    else
      sb.Append("");
  }
}
