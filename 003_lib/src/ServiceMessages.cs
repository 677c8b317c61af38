using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// An address list as the service sends and takes it: a JSON object whose "positionals" property
/// holds the entries.
/// </summary>
internal sealed class DataBundle : EventArgs
{
	public AddressRule[] Items = Array.Empty<AddressRule>();

	/// <summary>
	/// Rule groups sent beside the entries under "TrustedRanges".
	/// </summary>
	public IpRuleGroup[] Extras = Array.Empty<IpRuleGroup>();

	public static DataBundle Parse(string json)
	{
		if (string.IsNullOrEmpty(json))
			return new DataBundle();
		JObject obj = JObject.Parse(json);
		JToken items = obj["positionals"] ?? obj.Properties().FirstOrDefault()?.Value;
		return new DataBundle
		{
			Items = items?.ToObject<AddressRule[]>() ?? Array.Empty<AddressRule>(),
			Extras = obj["TrustedRanges"]?.ToObject<IpRuleGroup[]>() ?? Array.Empty<IpRuleGroup>()
		};
	}

	public string ToJson()
	{
		var obj = new JObject { ["positionals"] = JArray.FromObject(Items ?? Array.Empty<AddressRule>()) };
		if (Extras != null && Extras.Length > 0)
			obj["TrustedRanges"] = JArray.FromObject(Extras);
		return obj.ToString(Newtonsoft.Json.Formatting.None);
	}
}

/// <summary>
/// One line of the service log. In the service's list each entry is an element whose children hold,
/// in order, the kind number, the Base64 UTF-8 message and the binary timestamp.
/// </summary>
internal sealed class LogEntry
{
	public int Kind;

	public string Message = string.Empty;

	public DateTime Timestamp = DateTime.Now;

	public bool IsEmpty => string.IsNullOrEmpty(Message);

	public static LogEntry FromXml(XmlNode node)
	{
		var values = node.ChildNodes.OfType<XmlElement>().Select(e => e.InnerText).ToArray();
		if (values.Length < 3)
			return new LogEntry();
		return new LogEntry
		{
			Kind = int.Parse(values[0]),
			Message = Encoding.UTF8.GetString(Convert.FromBase64String(values[1])),
			Timestamp = DateTime.FromBinary(long.Parse(values[2]))
		};
	}

	public override string ToString()
	{
		return "[" + Kind + "] " + Timestamp.ToString("yyyy-MM-dd HH:mm:ss") + " " + Message;
	}
}

/// <summary>
/// The service log as the service sends it (an XML list of entries).
/// </summary>
internal sealed class LogEventArgs : EventArgs
{
	public LogEntry[] Entries = Array.Empty<LogEntry>();

	public static LogEventArgs Parse(string xml)
	{
		if (string.IsNullOrEmpty(xml))
			return new LogEventArgs();
		return new LogEventArgs { Entries = SafeXmlDocument.Parse(xml).RootNodes.OfType<XmlElement>().Select(LogEntry.FromXml).ToArray() };
	}
}


/// <summary>
/// What a connection test is run with, and the service's description text.
/// </summary>
internal sealed class Descriptor
{
	public string Identifier;

	public string Category;

	public string Title;

	public string Description;

	/// <summary>
	/// A support request (pipe 213) in the form of the configuration app's record: name (dj),
	/// e-mail (qd), comment and report (ix).
	/// </summary>
	public string ToJson()
	{
		return JsonConvert.SerializeObject(new { dj = Identifier, qd = Category, Comment = Title, ix = Description });
	}

	/// <summary>
	/// The service answers with a document whose notes element holds the description.
	/// </summary>
	public static Descriptor FromXml(string xml)
	{
		if (string.IsNullOrEmpty(xml))
			return new Descriptor();
		XmlElement root = SafeXmlDocument.Parse(xml).RootElement;
		Func<string, string> read = name => root.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase))?.InnerText;
		return new Descriptor
		{
			Identifier = read("Identifier"),
			Category = read("Category"),
			Title = read("Title"),
			Description = read("Description") ?? read("Notes") ?? root.InnerText
		};
	}
}

internal sealed class DescriptorEventArgs : EventArgs
{
	public Descriptor Descriptor;
}

internal sealed class TextEventArgs : EventArgs
{
	public string Text;
}

internal sealed class FlagEventArgs : EventArgs
{
	public bool Flag;
}


/// <summary>
/// A named entry of the service's entry store.
/// </summary>
internal sealed class ParentEntry
{
	public string Name;

	public Dictionary<string, object> Properties = new Dictionary<string, object>();

	public bool IsEmpty => string.IsNullOrEmpty(Name);

	public Dictionary<string, object> GetProperties() => Properties;
}

/// <summary>
/// The service's entry store: a JSON array of objects, each with a "Name".
/// </summary>
internal sealed class ItemsEventArgs : EventArgs
{
	public ParentEntry[] Items = Array.Empty<ParentEntry>();

	public static ItemsEventArgs Parse(string json)
	{
		if (string.IsNullOrEmpty(json))
			return new ItemsEventArgs();
		return new ItemsEventArgs
		{
			Items = JArray.Parse(json).OfType<JObject>().Select(o => new ParentEntry
			{
				Name = (string)o["Name"],
				Properties = o.ToObject<Dictionary<string, object>>()
			}).ToArray()
		};
	}
}

/// <summary>
/// Requests the service's entry store.
/// </summary>
internal sealed class ReadRequest : EventWaiter<ItemsEventArgs>
{
	public ReadRequest()
	{
		ShouldPrepare = false;
	}

	protected override void Subscribe(EventHandler<ItemsEventArgs> handler)
	{
		EventHub.EntriesReceived += handler;
		EventHub.RequestEntries();
	}

	protected override void Unsubscribe(EventHandler<ItemsEventArgs> handler)
	{
		EventHub.EntriesReceived -= handler;
	}
}
