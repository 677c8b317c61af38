using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;

/// <summary>
/// Kinds of provider a profile can use.
/// </summary>
internal enum DefaultTarget
{
	Unknown = -1,
	Invalid = Unknown,
	Null,
	Blank,
	Void,
	Text,
	Value,
	Flag,
	Code,
	Zero
}

/// <summary>
/// Kinds of data a profile can hold.
/// </summary>
internal enum ItemKey
{
	Unknown = -1,
	Primary,
	Secondary,
	Tertiary,
	Target,
	Entry,

	/// <summary>
	/// Entry data stands alone: it goes only with the Null provider.
	/// </summary>
	Standalone = Entry,
	Invalid = Unknown
}

/// <summary>
/// Command-line words of the provider kinds.
/// </summary>
internal sealed class EncodingOption : StringValueMap<DefaultTarget>
{
	public static readonly EncodingOption Instance = new EncodingOption();

	private EncodingOption() : base(Enum.GetValues(typeof(DefaultTarget)).Cast<DefaultTarget>().Where(k => k != DefaultTarget.Unknown).Distinct()
		.ToDictionary(k => k, k => k.ToString().ToLowerInvariant()), DefaultTarget.Unknown, null)
	{
		CaseInsensitive = true;
	}
}

/// <summary>
/// Command-line words of the data kinds.
/// </summary>
internal sealed class KindOption2 : StringValueMap<ItemKey>
{
	public static readonly KindOption2 Instance = new KindOption2();

	private KindOption2() : base(new Dictionary<ItemKey, string>
	{
		{ ItemKey.Primary, "primary" },
		{ ItemKey.Secondary, "secondary" },
		{ ItemKey.Tertiary, "tertiary" },
		{ ItemKey.Target, "target" },
		{ ItemKey.Entry, "entry" }
	}, ItemKey.Unknown, null)
	{
		CaseInsensitive = true;
	}
}

/// <summary>
/// Descriptions of the data kinds, shown in the help.
/// </summary>
internal sealed class ScopeOption : StringValueMap<ItemKey>
{
	public static readonly ScopeOption Instance = new ScopeOption();

	private ScopeOption() : base(new Dictionary<ItemKey, string>
	{
		{ ItemKey.Primary, "senders, recipients and subject" },
		{ ItemKey.Secondary, "address and setting" },
		{ ItemKey.Tertiary, "value and number" },
		{ ItemKey.Target, "one target" },
		{ ItemKey.Entry, "one entry with a detail row" }
	}, ItemKey.Unknown, null)
	{
	}
}

/// <summary>
/// The provider of a profile: its kind and payload. The XML form is a "provider" element with the
/// kind number and the payload's own XML; the dictionary form names the kind by its word.
/// </summary>
internal abstract class ItemFactory
{
	public abstract DefaultTarget Kind { get; }

	public Payload CurrentPayload;

	public Payload Payload => CurrentPayload;

	public DefaultTarget Target => Kind;

	public string ToXml()
	{
		return "<provider><kind>" + (int)Kind + "</kind><payload>" + (CurrentPayload?.ToXml() ?? string.Empty) + "</payload></provider>";
	}

	public Dictionary<string, object> ToDictionary()
	{
		return new Dictionary<string, object>
		{
			{ "kind", EncodingOption.Instance[Kind] },
			{ "payload", CurrentPayload?.ToDictionary() ?? new Dictionary<string, object>() }
		};
	}

	/// <summary>
	/// A new provider of the kind; for the Text kind, non-empty payloadXml is read as its text
	/// payload. An unknown kind throws ArgumentException.
	/// </summary>
	public static ItemFactory Create(DefaultTarget kind, string payloadXml)
	{
		ItemFactory provider;
		switch (kind)
		{
			case DefaultTarget.Null: provider = new NullProvider(); break;
			case DefaultTarget.Blank: provider = new BlankProvider(); break;
			case DefaultTarget.Void: provider = new VoidProvider(); break;
			case DefaultTarget.Text: provider = new TextProvider(); break;
			case DefaultTarget.Value: provider = new ValueProvider(); break;
			case DefaultTarget.Flag: provider = new FlagProvider(); break;
			case DefaultTarget.Code: provider = new CodeProvider(); break;
			case DefaultTarget.Zero: provider = new ZeroProvider(); break;
			default: throw new ArgumentException("Unknown provider kind: " + kind);
		}
		if (kind == DefaultTarget.Text && !string.IsNullOrEmpty(payloadXml))
			provider.CurrentPayload = TextPayload.FromXml(payloadXml);
		return provider;
	}

	public static ItemFactory FromXml(string xml)
	{
		XmlElement root = SafeXmlDocument.Parse("<root>" + xml + "</root>").RootElement;
		XmlElement provider = root["provider"] ?? root;
		return Create((DefaultTarget)int.Parse(provider["kind"].InnerText), provider["payload"]?.InnerXml);
	}

	public static ItemFactory FromDictionary(Dictionary<string, object> values)
	{
		DefaultTarget kind = EncodingOption.Instance[(string)values["kind"]];
		ItemFactory provider = Create(kind, null);
		object payload;
		if (values.TryGetValue("payload", out payload) && payload is Dictionary<string, object>)
			provider.CurrentPayload = Payload.Create(kind, (Dictionary<string, object>)payload) ?? provider.CurrentPayload;
		return provider;
	}
}

/// <summary>
/// Empty payloads of the value, flag and code providers.
/// </summary>
internal sealed class ValuePayload : Payload
{
	public override bool HasContent => false;

	public override string ToXml() => string.Empty;

	public override Dictionary<string, object> ToDictionary() => new Dictionary<string, object>();

	public static ValuePayload FromDictionary(Dictionary<string, object> values) => new ValuePayload();
}

internal sealed class FlagPayload : Payload
{
	public override bool HasContent => false;

	public override string ToXml() => string.Empty;

	public override Dictionary<string, object> ToDictionary() => new Dictionary<string, object>();

	public static FlagPayload FromDictionary(Dictionary<string, object> values) => new FlagPayload();
}

internal sealed class CodePayload : Payload
{
	public override bool HasContent => false;

	public override string ToXml() => string.Empty;

	public override Dictionary<string, object> ToDictionary() => new Dictionary<string, object>();

	public static CodePayload FromDictionary(Dictionary<string, object> values) => new CodePayload();
}

/// <summary>
/// The data a profile holds. Its text, number and yes/no fields are stored; the XML form is a
/// "data" element with the kind number and one element per field, the dictionary form has the
/// kind word under "kind" and one entry per field.
/// </summary>
internal abstract class ItemData
{
	public abstract ItemKey Key { get; }

	private IEnumerable<FieldInfo> StoredFields => GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
		.Where(f => f.FieldType == typeof(string) || f.FieldType == typeof(bool) || f.FieldType == typeof(int));

	/// <summary>
	/// Rebuilds the values derived from the stored fields after a load.
	/// </summary>
	protected virtual void Restore()
	{
	}

	/// <summary>
	/// Copies derived values back into the stored fields before a save.
	/// </summary>
	protected virtual void Capture()
	{
	}

	public string ToXml()
	{
		Capture();
		var builder = new StringBuilder("<data><kind>" + (int)Key + "</kind>");
		foreach (var field in StoredFields)
		{
			object value = field.GetValue(this);
			if (value != null)
				builder.Append("<" + field.Name + ">" + SecurityElement.Escape(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)) + "</" + field.Name + ">");
		}
		return builder.Append("</data>").ToString();
	}

	/// <summary>
	/// With detailed false, empty fields are left out.
	/// </summary>
	public Dictionary<string, object> ToDictionary(bool detailed = false)
	{
		Capture();
		var values = new Dictionary<string, object> { { "kind", KindOption2.Instance[Key] } };
		foreach (var field in StoredFields)
		{
			object value = field.GetValue(this);
			if (detailed || (value != null && !(value is string && ((string)value).Length == 0)))
				values[field.Name] = value is string ? value : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
		return values;
	}

	public static ItemData Create(ItemKey key)
	{
		switch (key)
		{
			case ItemKey.Primary: return new PrimaryRecord();
			case ItemKey.Secondary: return new SecondaryRecord();
			case ItemKey.Tertiary: return new TertiaryRecord();
			case ItemKey.Target: return new ItemTarget();
			case ItemKey.Entry: return new EntryTarget();
			default: throw new ArgumentException("Unknown data kind: " + key);
		}
	}

	private void Set(string name, string text)
	{
		FieldInfo field = StoredFields.FirstOrDefault(f => f.Name == name);
		if (field == null)
			return;
		if (field.FieldType == typeof(string))
			field.SetValue(this, text);
		else if (field.FieldType == typeof(bool))
			field.SetValue(this, bool.Parse(text));
		else
			field.SetValue(this, int.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Reads the XML form; fallback is the kind used when the XML names none.
	/// </summary>
	public static ItemData FromXml(string xml, ItemKey? fallback)
	{
		XmlElement root = SafeXmlDocument.Parse("<root>" + xml + "</root>").RootElement;
		XmlElement data = root["data"] ?? root;
		XmlElement kind = data["kind"];
		ItemData item = Create(kind != null ? (ItemKey)int.Parse(kind.InnerText) : fallback ?? ItemKey.Primary);
		foreach (XmlElement element in data.ChildNodes.OfType<XmlElement>().Where(e => e.Name != "kind"))
			item.Set(element.Name, element.InnerText);
		item.Restore();
		return item;
	}

	public static ItemData FromDictionary(Dictionary<string, object> values)
	{
		ItemData item = Create(KindOption2.Instance[(string)values["kind"]]);
		foreach (var pair in values.Where(p => p.Key != "kind" && p.Value != null))
			item.Set(pair.Key, Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture));
		item.Restore();
		return item;
	}
}

internal sealed class PrimaryRecord : ItemData
{
	public string Name;
	public string Senders;
	public string Recipients;
	public string Subject;
	public string Note;

	public override ItemKey Key => ItemKey.Primary;
}

internal sealed class SecondaryRecord : ItemData
{
	public string Name;
	public bool IsActive;
	public string Address;
	public string Setting;
	public ConfigOption ParsedSetting;
	public string Note;

	public override ItemKey Key => ItemKey.Secondary;

	protected override void Restore()
	{
		ParsedSetting = ConfigOption.Create(Setting);
	}
}

internal sealed class TertiaryRecord : ItemData
{
	public string Name;
	public string Value;
	public int Number;
	public bool Enabled;

	public override ItemKey Key => ItemKey.Tertiary;
}

internal sealed class ItemTarget : ItemData
{
	public string Name;
	public ConfigOption Option;

	public override ItemKey Key => ItemKey.Target;

	protected override void Restore()
	{
		Option = ConfigOption.Create(Name);
	}
}

internal sealed class EntryTarget : ItemData
{
	public string Name;
	public ConfigOption Option;
	public TableRow Row;
	public string Detail;
	public string Note;

	public override ItemKey Key => ItemKey.Entry;

	protected override void Restore()
	{
		Option = ConfigOption.Create(Name);
		if (Detail != null)
			Row = new TableRow { Value = Detail };
	}

	protected override void Capture()
	{
		Detail = Row?.Value;
	}
}

/// <summary>
/// The detail row of an entry.
/// </summary>
internal sealed class TableRow
{
	public string Value;
}
