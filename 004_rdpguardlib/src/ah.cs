/*
 * Holds one named setting tied to an IP range, with a display name and a display kind, and
 * converts it to and from JSON and XML. Both writers emit only the values that differ from
 * defaults. Parse picks the reader by the text's first character. Value equality (Equals, ==,
 * IsSameAs and the hash) compares range, effective name, effective display name and kind, and
 * ignores Created.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Security;
using System.Text;
using System.Xml;

/// <summary>
/// The attribute makes JsonConvert route every Setting through DpJsonConverter, so ToJson and Parse
/// both use the custom layout below.
/// </summary>
[JsonConverter (typeof (Setting.DpJsonConverter))]
public class Setting {
	public class DpJsonConverter : JsonConverter {
		public override void WriteJson(JsonWriter _w, object _value, JsonSerializer _s)
		{
			Setting setting = (Setting)_value;
			_w.WriteStartObject();
			_w.WritePropertyName(ResourceStringTable.GetString(25575));
			_s.Serialize(_w, setting.Origin);
			// Name is written only when it differs from DefaultName, so an unset name or one set
			// explicitly to DefaultName is left out.
			if (setting.IsNameChanged) {
				_w.WritePropertyName(ResourceStringTable.GetString(25577));
				_s.Serialize(_w, setting.Name);
			}
			// Tests the raw field rather than DisplayName, so the registry fallback text is never
			// persisted.
			if (!string.IsNullOrEmpty(setting.displayName)) {
				_w.WritePropertyName(ResourceStringTable.GetString(25579));
				_s.Serialize(_w, setting.displayName);
			}
			if (DisplayKind.Default != setting.Kind) {
				_w.WritePropertyName(ResourceStringTable.GetString(25581));
				_s.Serialize(_w, (int)setting.Kind);
			}
			_w.WriteEndObject();
		}

		public override object ReadJson(JsonReader _r, Type _0, object _1, JsonSerializer _2)
		{
			// A missing key leaves that member at its constructor default: Origin as
			// IpRange.Empty, names empty, Kind at its zero value.
			JObject jObject = JObject.Load(_r);
			Setting setting = new Setting();
			if (jObject.TryGetValue(ResourceStringTable.GetString(25583), out var value)) {
				setting.Origin = value.ToObject<IpRange>();
			}
			if (jObject.TryGetValue(ResourceStringTable.GetString(25553), out value)) {
				setting.Name = (string)value;
			}
			if (jObject.TryGetValue(ResourceStringTable.GetString(25555), out value)) {
				setting.displayName = (string)value;
			}
			if (jObject.TryGetValue(ResourceStringTable.GetString(25557), out value)) {
				// The integer is cast without a range check, so any number becomes a DisplayKind.
				setting.Kind = (DisplayKind)(int)value;
			}
			return setting;
		}

		public override bool CanConvert(Type objectType)
		{
			return typeof(Setting).IsAssignableFrom(objectType);
		}
	}

	public static string DefaultName = ResourceStringTable.GetString(25597);

	public IpRange Origin = IpRange.Empty;

	private string displayName = string.Empty;

	/// <summary>
	/// With no explicit text, the getter returns the registry entry for Kind. Comparisons and the
	/// hash use this effective value.
	/// </summary>
	public string DisplayName {
		get {
			if (string.IsNullOrEmpty(displayName)) {
				return LevelNameRegistry.Instance[(PipeCommand)Kind];
			}
			return displayName;
		}	
		set {
			displayName = value;
		}
	}

	public DisplayKind Kind;

	/// <summary>
	/// Set at construction and never serialized, so every parsed instance carries the time it was
	/// parsed.
	/// </summary>
	public DateTime Created = DateTime.Now;

	private string name;

	public string Name {
		get {
			if (string.IsNullOrEmpty(name)) {
				return DefaultName;
			}
			return name;
		}		
		set {
			name = value;
		}
	}

	public bool IsNameChanged => DefaultName != Name;

	public override string ToString()
	{
		return string.Format(ResourceStringTable.GetString(25219), Origin, Name, this.DisplayName, Kind, Created);
	}

	public string ToJson()
	{
		return JsonConvert.SerializeObject(this);
	}

	public string ToXml()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(ResourceStringTable.GetString(25153));
		// Origin is always written in CIDR form. Each text value is XML-escaped, while Kind is
		// written as a plain integer.
		stringBuilder.AppendFormat(ResourceStringTable.GetString(25158), ResourceStringTable.GetString(25141), SecurityElement.Escape(Origin.ToCidrString()));
		if (IsNameChanged) {
			stringBuilder.AppendFormat(ResourceStringTable.GetString(25158), ResourceStringTable.GetString(25143), SecurityElement.Escape(Name));
		}

		if (!string.IsNullOrEmpty(displayName))
		{
			stringBuilder.AppendFormat(ResourceStringTable.GetString(25158), ResourceStringTable.GetString(25145), SecurityElement.Escape(displayName));
		}

		if (DisplayKind.Default != Kind)
		{
			stringBuilder.AppendFormat(ResourceStringTable.GetString(25158), ResourceStringTable.GetString(25147), (int)Kind);
		}

		stringBuilder.Append(ResourceStringTable.GetString(25149));
		return stringBuilder.ToString();
	}

	public static Setting Parse(string text)
	{
		// Both null and "" throw ArgumentNullException, because the first character is read next.
		if (string.IsNullOrEmpty(text))
		{
			throw new ArgumentNullException(ResourceStringTable.GetString(25123));
		}

		// For example, "{...}" goes to the JSON converter and "<...>" goes to DeserializeXml.
		// Leading whitespace falls through to NotSupportedException.
		if ('{' == text[0])
		{
			return JsonConvert.DeserializeObject<Setting>(text);
		}
		if ('<' == text[0])
		{
			return DeserializeXml(text);
		}
		throw new NotSupportedException(ResourceStringTable.GetString(25114) + text);
	}

	public static Setting DeserializeXml(string _xml)
	{
		XmlLoader docById = XmlLoader.FromXml(_xml);
		// Reads from the named child of the root when that child exists, and from the root itself
		// otherwise.
		XmlElement xmlElement = docById.DocumentElement[ResourceStringTable.GetString(25586)];
		XmlElement xmlElement2;
		if (xmlElement == null)
		{
			xmlElement2 = docById.DocumentElement;
		}
		else
		{
			xmlElement2 = xmlElement;
		}

		Setting setting = new Setting();
		if (xmlElement2[ResourceStringTable.GetString(25589)] != null)
		{
			setting.Origin = IpRange.Parse(xmlElement2[ResourceStringTable.GetString(25589)].InnerText);
		}

		if (xmlElement2[ResourceStringTable.GetString(25591)] != null)
		{
			setting.Name = xmlElement2[ResourceStringTable.GetString(25591)].InnerText;
		}

		if (xmlElement2[ResourceStringTable.GetString(25593)] != null)
		{
			setting.displayName = xmlElement2[ResourceStringTable.GetString(25593)].InnerText;
		}

		if (xmlElement2[ResourceStringTable.GetString(25595)] != null)
		{
			// int.Parse throws FormatException on non-numeric text.
			setting.Kind = (DisplayKind)int.Parse(xmlElement2[ResourceStringTable.GetString(25595)].InnerText);
		}

		return setting;
	}

	public override bool Equals(object _v2)
	{
		if (_v2 == null)
		{
			return false;
		}
		// Here _v2 is typed object, so this == compares references rather than calling the Setting
		// operator.
		if (this == _v2)
		{
			return true;
		}
		// Requires the exact same runtime type. IsSameAs skips this check, so a derived instance
		// can match there but not here.
		if (_v2.GetType() != GetType())
		{
			return false;
		}
		return HasSameValues((Setting)_v2);
	}

	public bool IsSameAs(Setting _v2)
	{
		if ((object)_v2 == null)
		{
			return false;
		}
		if ((object)this == (object)_v2)
		{
			return true;
		}
		return HasSameValues(_v2);
	}

	private bool HasSameValues(Setting _v2)
	{
		if (Origin == _v2.Origin && string.Equals(DisplayName, _v2.DisplayName) && string.Equals(Name, _v2.Name))
		{
			return Kind == _v2.Kind;
		}
		return false;
	}

	public override int GetHashCode()
	{
		// Folds the same four values HasSameValues compares in FNV-1a style, so equal settings
		// always hash alike.
		return unchecked((((((-2128831035 * 16777619) ^ (Origin?.GetHashCode() ?? 0)) * 16777619 ^ (DisplayName?.GetHashCode() ?? 0)) * 16777619) ^ (Name?.GetHashCode() ?? 0)) * 16777619 ^ Kind.GetHashCode());
	}

	public static bool operator ==(Setting _set1, Setting _set2)
	{
		if ((object)_set1 != null)
		{
			return _set1.IsSameAs(_set2);
		}
		// With a null left side, the result is true only when both sides are null.
		return (object)_set2 == null;
	}

	public static bool operator !=(Setting _set1, Setting _set2)
	{
		return !(_set1 == _set2);
	}
}

public class DpEventArgs : EventArgs {
	public Setting[] Items;

	public DpEventArgs(Setting _set)
	{
		Items = new Setting[] { _set };
	}

	public DpEventArgs(Setting[] _set)
	{
		// Keeps the caller's array itself, so later changes to it show through Items.
		this.Items = _set;
	}
}
