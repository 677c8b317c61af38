using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Settings of one protection slot. Kind is the slot number (the index into SettingKeys.Names). The
/// text form is Base64 of UTF-8 JSON: the shared fields first, then the subclass's own.
/// </summary>
internal abstract class SettingBase
{
	private const string MonitoredKey = "monitored";
	private const string AllAddressesKey = "allAddresses";
	private const string AddressesKey = "addresses";
	private const string PortsKey = "ports";
	private const string LevelKey = "level";
	private const string KindKey = "kind";
	private const string AllowAllKey = "allowAll";
	private const string RangesKey = "ranges";
	private const string CodesKey = "codes";
	private const string TagsKey = "tags";
	private const string ParentKey = "parent";

	public bool Monitored;

	public bool AllAddresses = true;

	private string[] addresses;

	private ushort[] ports;

	public ConfigState State;

	public ParentEntry Parent = new ParentEntry();

	public LevelKind Level;

	public PhaseKind Phase;

	public bool AllowAll = true;

	public IEnumerable<IpRange> Ranges = new IpRange[0];

	public ushort[] Codes = new ushort[0];

	public string[] Tags = new string[0];

	public abstract int Kind { get; }

	/// <summary>
	/// With no stored list this is one empty address.
	/// </summary>
	public string[] Addresses
	{
		get { return addresses != null && addresses.Length > 0 ? addresses : new[] { string.Empty }; }
		set { addresses = value; }
	}

	public virtual ushort[] Ports
	{
		get { return ports ?? Array.Empty<ushort>(); }
		set { ports = value; }
	}

	protected abstract void Serialize(Dictionary<string, object> json);

	protected abstract void Deserialize(JObject obj);

	public string ToText()
	{
		var json = new Dictionary<string, object>
		{
			{ MonitoredKey, Monitored },
			{ AllAddressesKey, AllAddresses },
			{ AddressesKey, Addresses },
			{ PortsKey, Ports },
			{ LevelKey, (int)Level },
			{ KindKey, (int)Phase },
			{ AllowAllKey, AllowAll },
			{ RangesKey, Ranges },
			{ CodesKey, Codes },
			{ TagsKey, Tags },
			{ ParentKey, Parent.IsEmpty ? null : Parent.Name }
		};
		Serialize(json);
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(json)));
	}

	/// <summary>
	/// Empty text gives the defaults. Text that does not parse leaves the defaults and whatever was
	/// read before the failure.
	/// </summary>
	public static SettingBase Create(Type type, string text)
	{
		var setting = (SettingBase)Activator.CreateInstance(type);
		if (string.IsNullOrEmpty(text))
			return setting;
		try
		{
			var obj = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
			setting.Monitored = (bool?)obj[MonitoredKey] ?? setting.Monitored;
			setting.AllAddresses = (bool?)obj[AllAddressesKey] ?? setting.AllAddresses;
			setting.addresses = obj[AddressesKey]?.ToObject<string[]>();
			setting.ports = obj[PortsKey]?.ToObject<ushort[]>();
			setting.Level = (LevelKind)((int?)obj[LevelKey] ?? 0);
			setting.Phase = (PhaseKind)((int?)obj[KindKey] ?? 0);
			setting.AllowAll = (bool?)obj[AllowAllKey] ?? setting.AllowAll;
			setting.Ranges = obj[RangesKey]?.ToObject<IpRange[]>() ?? setting.Ranges;
			setting.Codes = obj[CodesKey]?.ToObject<ushort[]>() ?? setting.Codes;
			setting.Tags = obj[TagsKey]?.ToObject<string[]>() ?? setting.Tags;
			setting.Parent = new ParentEntry { Name = (string)obj[ParentKey] };
			setting.Deserialize(obj);
		}
		catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidCastException || e is NullReferenceException || e is ArgumentException)
		{
		}
		return setting;
	}

	protected void AppendAddressList(StringBuilder builder)
	{
		builder.Append(AllAddresses ? "*" : string.Join(", ", Addresses));
		builder.AppendLine();
	}
}

internal enum ConfigState
{
	Default,
	Loaded
}

internal enum EndpointMode
{
	Unknown = -1,
	Automatic = 0,
	Manual = 1
}

internal enum SmtpLevel
{
	Unknown = -1,
	First,
	Second,
	Third,
	Fourth,
	Fifth,
	Sixth,
	Seventh,
	Eighth,
	Ninth
}

internal enum ReportStatus
{
	Unknown = -1,
	First,
	Second,
	Third,
	Fourth,
	Fifth,
	Sixth,
	Seventh
}

internal enum FilterKind
{
	Unknown,
	Json,
	Xml,
	Csv
}

/// <summary>
/// What a setting command does with its value: print it, set it, or hand the words on to its own
/// group.
/// </summary>
internal enum Mode
{
	Group,
	Get,
	Set
}

internal static class Registry2
{
	public static readonly StringValueMap<Mode> Modes = new StringValueMap<Mode>(new Dictionary<Mode, string>
	{
		{ Mode.Get, "get" },
		{ Mode.Set, "set" }
	}, Mode.Group, null) { CaseInsensitive = true };
}

/// <summary>
/// Slot 2: a list of numbers from a fixed set and a list of words.
/// </summary>
internal sealed class FormatSettings : SettingBase
{
	public static readonly int[] AllowedNumbers = { 1, 2, 3, 4, 5 };

	public int[] Numbers = Array.Empty<int>();

	public string[] Items = Array.Empty<string>();

	public override int Kind => 2;

	protected override void Serialize(Dictionary<string, object> json)
	{
		json.Add("numbers", Numbers);
		json.Add("items", Items);
	}

	protected override void Deserialize(JObject obj)
	{
		Numbers = obj["numbers"]?.ToObject<int[]>() ?? Numbers;
		Items = obj["items"]?.ToObject<string[]>() ?? Items;
	}
}

/// <summary>
/// Slots 3, 4 and 6 hold no values of their own.
/// </summary>
internal sealed class SerializerSettings : SettingBase
{
	public override int Kind => 3;

	protected override void Serialize(Dictionary<string, object> json)
	{
	}

	protected override void Deserialize(JObject obj)
	{
	}
}

internal sealed class RenderSettings : SettingBase
{
	public override int Kind => 4;

	protected override void Serialize(Dictionary<string, object> json)
	{
	}

	protected override void Deserialize(JObject obj)
	{
	}
}

internal sealed class EncodingSettings : SettingBase
{
	public override int Kind => 6;

	protected override void Serialize(Dictionary<string, object> json)
	{
	}

	protected override void Deserialize(JObject obj)
	{
	}
}

/// <summary>
/// Slot 12: one pattern text.
/// </summary>
internal sealed class ConfigEntry : SettingBase
{
	public string Pattern;

	public override int Kind => 12;

	protected override void Serialize(Dictionary<string, object> json)
	{
		json.Add("pattern", Pattern);
	}

	protected override void Deserialize(JObject obj)
	{
		Pattern = (string)obj["pattern"];
	}
}

/// <summary>
/// One country of the GeoIP rules: its code and display name.
/// </summary>
internal sealed class AccessRule
{
	public string Code;

	public string DisplayName;

	public Dictionary<string, object> ToDictionary()
	{
		return new Dictionary<string, object> { { "code", Code }, { "name", DisplayName } };
	}

	public static AccessRule FromJObject(JObject obj)
	{
		return new AccessRule { Code = (string)obj["code"], DisplayName = (string)obj["name"] };
	}
}

/// <summary>
/// Names of the level and kind values of a protection slot, as typed on the command line.
/// </summary>
internal static class LevelTable
{
	public static readonly StringValueMap<LevelKind> Map = new StringValueMap<LevelKind>(
		Enum.GetValues(typeof(LevelKind)).Cast<LevelKind>().Distinct().ToDictionary(value => value, value => value.ToString()), LevelKind.Level0, null) { CaseInsensitive = true, ThrowOnMissing = true };
}

internal static class KindTable
{
	public static readonly StringValueMap<PhaseKind> Map = new StringValueMap<PhaseKind>(
		Enum.GetValues(typeof(PhaseKind)).Cast<PhaseKind>().Distinct().ToDictionary(value => value, value => value.ToString()), PhaseKind.PhaseNone, null) { CaseInsensitive = true, ThrowOnMissing = true };
}

/// <summary>
/// A comma-separated list of numbers from 0 to 65535.
/// </summary>
internal static class UShortCodec
{
	public static string Join(ushort[] values)
	{
		return values == null ? string.Empty : string.Join(",", values);
	}

	/// <summary>
	/// Empty text gives the fallback, or an empty list without one. Anything that is not a number
	/// from 0 to 65535 throws FormatException.
	/// </summary>
	public static ushort[] Parse(string text, ushort[] fallback)
	{
		if (string.IsNullOrWhiteSpace(text))
			return fallback ?? new ushort[0];
		return text.Split(',').Select(part =>
		{
			ushort value;
			if (!ushort.TryParse(part.Trim(), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out value))
				throw new FormatException("Not a number from 0 to 65535: " + part.Trim());
			return value;
		}).ToArray();
	}
}
