/*
 * Holds one set of alert settings (an address range, a URL with a shared default, an account, a
 * realm, an optional label and a mode) and converts it to and from XML and JSON. Parse picks the
 * format from the first character. Both writers omit values still at their defaults, and both
 * readers leave missing values at the defaults set by the field initializers. The Label and Url
 * getters fall back to a catalog entry and to DefaultUrl when nothing was set, and equality,
 * hashing and IsModified all read through those getters. Created is set at construction and takes
 * part in neither serialization nor equality.
 */
using System;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rdpguard_svc.Properties;

[JsonConverter(typeof(SettingsJsonConverter))]
public partial class Alert
{
    private string _url;

    /// <summary>
    /// Defaults to IpAddressRange.Empty, which both writers still emit, since the ip value is
    /// written unconditionally.
    /// </summary>
    public IpAddressRange Kind = IpAddressRange.Empty;

    /// <summary>
    /// Returns the explicitly set label, or the catalog entry for the current Mode when none is
    /// set. Because the fallback follows Mode, changing Mode also changes an unset Label.
    /// </summary>
    public string Label
    {
        get
        {
            if (!String.IsNullOrEmpty(_label))
                return _label;

            return LabelCatalog.Instance[this.Mode];
        }
        set { _label = value; }
    }

    /// <summary>
    /// Assigning null or an empty string makes the getter fall back to DefaultUrl again, so setting
    /// "" is the same as never setting it.
    /// </summary>
    public string Url
    {
        get
        {
            if (!String.IsNullOrEmpty(_url))
                return _url;

            return DefaultUrl;
        }
        set { _url = value; }
    }

    public string Account = string.Empty;

    public string Realm = string.Empty;

    public LabelKind Mode;

    public bool IsDefault
    {
        get { return Mode == LabelKind.a; }
    }

    /// <summary>
    /// Compares through the Url getter, so an unset _url reads as DefaultUrl and gives false.
    /// Explicitly assigning DefaultUrl also gives false, and the writers then leave email out.
    /// </summary>
    public bool IsModified
    {
        get { return !String.Equals(DefaultUrl, Url); }
    }

    /// <summary>
    /// Taken from local time at construction. Neither reader sets it, so a parsed Alert carries the
    /// time it was parsed, not a stored time.
    /// </summary>
    public DateTime Created = DateTime.Now;

    private string _label = string.Empty;

    /// <summary>
    /// Static and mutable: changing it changes Url and IsModified for every instance that has no
    /// explicit URL.
    /// </summary>
    public static string DefaultUrl = Resources.settings_default_url;

    public override string ToString()
    {
        return string.Format(
                   "COMMON Lic:{0} User_Id:{1} Tag:{2} Realm:{3}",
                   Kind, Url, Account, Realm) +
               string.Format(
                   "GeoDB_KEY:{0} FireHOSE_type:{1} Start:{2}",
                   Label, Mode, Created);
    }

    public string ToJson()
    {
        // Goes through SettingsJsonConverter because of the class attribute, so the output uses
        // the property names that converter writes rather than the field names.
        return JsonConvert.SerializeObject(this);
    }

    public string ToXml()
    {
        StringBuilder bld = new StringBuilder(2048);
        bld.Append(@"<settings>");
        bld.AppendFormat(CultureInfo.InvariantCulture, @"<ip>{0}</ip>", SecurityElement.Escape(Kind.ToCidrString()));

        if (IsModified)
            bld.AppendFormat(CultureInfo.InvariantCulture, @"<email>{0}</email>", SecurityElement.Escape(Url));

        if (!String.IsNullOrEmpty(Account))
            bld.AppendFormat(CultureInfo.InvariantCulture, @"<user_id>{0}</user_id>", SecurityElement.Escape(Account));

        if (!String.IsNullOrEmpty(Realm))
            bld.AppendFormat(CultureInfo.InvariantCulture, @"<customer_tag>{0}</customer_tag>", SecurityElement.Escape(Realm));

        // Reads the _label field rather than Label, so a label that comes only from the catalog is
        // never written and is derived from Mode again on load.
        if (!String.IsNullOrEmpty(_label))
            bld.AppendFormat(CultureInfo.InvariantCulture, @"<k>{0}</k>", SecurityElement.Escape(_label));

        // Mode is written as its integer value unless it equals LabelKind.f.
        if (LabelKind.f != Mode)
            bld.AppendFormat(CultureInfo.InvariantCulture, @"<firehose_geo_ipdb>{0}</firehose_geo_ipdb>", (int) Mode);

        bld.Append(@"</settings>");
        return bld.ToString();
    }

    public static Alert Parse(string s)
    {
        // Null and empty input both throw ArgumentNullException. No whitespace is trimmed, so
        // input that starts with a space falls through to NotSupportedException.
        if (String.IsNullOrEmpty(s))
            throw new ArgumentNullException(nameof(s));

        if ('{' == s[0])
            return JsonConvert.DeserializeObject<Alert>(s);

        if ('<' == s[0])
            return ParseXml(s);

        throw new System.NotSupportedException(Resources.settings_unknown_conf_fmt + s);
    }

    public static Alert ParseXml(string s)
    {
        SafeXmlDocument xmlDocument = SafeXmlDocument.FromXml(s);
        // Accepts a document whose root holds a settings child element, or one whose root is the
        // settings element itself. The indexer returns the first child with that name.
        XmlElement settings = (XmlElement) xmlDocument.DocumentElement[@"settings"];
        if (null == settings)
            settings = xmlDocument.DocumentElement;
        Alert retObj = new Alert();
        if (null != settings[@"ip"])
            retObj.Kind = IpAddressRange.Parse(settings[@"ip"].InnerText);
        if (null != settings[@"email"])
            retObj.Url = settings[@"email"].InnerText;
        if (null != settings[@"user_id"])
            retObj.Account = settings[@"user_id"].InnerText;
        if (null != settings[@"customer_tag"])
            retObj.Realm = settings[@"customer_tag"].InnerText;
        if (null != settings[@"k"])
            retObj.Label = settings[@"k"].InnerText;
        // Int32.Parse throws on a non-numeric value, and any integer it returns is cast to
        // LabelKind as is.
        if (null != settings[@"firehose_geo_ipdb"])
            retObj.Mode = (LabelKind) Int32.Parse(settings[@"firehose_geo_ipdb"].InnerText);

        return retObj;
    }

    public override bool Equals(object obj)
    {
        if (null == obj)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        // Requires the exact same runtime type, while IsEqualTo and == accept any Alert.
        if (obj.GetType() != GetType())
            return false;
        return FieldsEqual((Alert) obj);
    }

    public bool IsEqualTo(Alert _set)
    {
        if (ReferenceEquals(_set, null))
            return false;
        if (ReferenceEquals(this, _set))
            return true;
        return FieldsEqual(_set);
    }

    /// <summary>
    /// Compares Label and Url through their getters, so an explicit label equal to the catalog
    /// entry matches an unset one. Created is not compared.
    /// </summary>
    private bool FieldsEqual(Alert _set1)
    {
        return Kind == _set1.Kind
            && String.Equals(Label, _set1.Label)
            && String.Equals(Url, _set1.Url)
            && String.Equals(Account, _set1.Account)
            && String.Equals(Realm, _set1.Realm)
            && Mode == _set1.Mode;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // FNV-style mixing: it starts from the offset basis times the prime, then xors in each
            // field hash and multiplies by 16777619, with overflow wrapping inside unchecked. It
            // hashes the same fields FieldsEqual compares, so equal objects hash alike.
            int hash = (int) 2166136261 * 16777619;
            hash = (hash ^ (ReferenceEquals(Kind, null) ? 0 : Kind.GetHashCode())) * 16777619;
            hash = (hash ^ (ReferenceEquals(Label, null) ? 0 : Label.GetHashCode())) * 16777619;
            hash = (hash ^ (ReferenceEquals(Url, null) ? 0 : Url.GetHashCode())) * 16777619;
            hash = (hash ^ (ReferenceEquals(Account, null) ? 0 : Account.GetHashCode())) * 16777619;
            hash = (hash ^ (ReferenceEquals(Realm, null) ? 0 : Realm.GetHashCode())) * 16777619;
            hash = hash ^ Mode.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// A null left side equals only a null right side. Otherwise IsEqualTo returns false for a null
    /// right side.
    /// </summary>
    public static bool operator ==(Alert _set1, Alert _set2)
    {
        if (!ReferenceEquals(_set1, null))
            return _set1.IsEqualTo(_set2);

        return ReferenceEquals(_set2, null);
    }

    public static bool operator !=(Alert _set1, Alert _set2)
    {
        return !(_set1 == _set2);
    }

    private class SettingsJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var settings = (Alert) value;

            writer.WriteStartObject();
            writer.WritePropertyName("ip");
            serializer.Serialize(writer, settings.Kind);

            // email is written only when Url differs from DefaultUrl, matching ToXml.
            if (settings.IsModified)
            {
                writer.WritePropertyName("email");
                serializer.Serialize(writer, settings.Url);
            }

            if (!String.IsNullOrEmpty(settings.Account))
            {
                writer.WritePropertyName("user_id");
                serializer.Serialize(writer, settings.Account);
            }

            if (!String.IsNullOrEmpty(settings.Realm))
            {
                // The realm is written under the key tag here but as customer_tag in XML, so the
                // two formats do not share every key name.
                writer.WritePropertyName("tag");
                serializer.Serialize(writer, settings.Realm);
            }

            if (!String.IsNullOrEmpty(settings._label))
            {
                writer.WritePropertyName("k");
                serializer.Serialize(writer, settings._label);
            }

            if (LabelKind.f != settings.Mode)
            {
                writer.WritePropertyName("firehose_geo_ipdb");
                serializer.Serialize(writer, (int) settings.Mode);
            }

            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // JObject.Load reads the whole object first, so key order does not matter and unknown
            // keys are ignored.
            var jobject = JObject.Load(reader);
            var settings = new Alert();

            if (jobject.TryGetValue("ip", out var o))
                settings.Kind = o.ToObject<IpAddressRange>();
            if (jobject.TryGetValue("email", out var o1))
                settings.Url = (string) o1;
            if (jobject.TryGetValue("user_id", out var o2))
                settings.Account = (string) o2;
            if (jobject.TryGetValue("tag", out var o4))
                settings.Realm = (string) o4;
            // _label is assigned directly, mirroring the writer. A (string) cast on a JSON null
            // gives null, which the Label getter treats as unset.
            if (jobject.TryGetValue("k", out var o5))
                settings._label = (string) o5;
            if (jobject.TryGetValue("firehose_geo_ipdb", out var o6))
                settings.Mode = (LabelKind) (int) o6;

            return settings;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Alert).IsAssignableFrom(objectType);
        }
    }
}
