using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// One named value of a settings store. Reads fall back to the default while nothing is assigned;
/// assigning null or empty text brings the default back.
/// </summary>
internal sealed class ConfigNode
{
	public readonly string Key;

	public readonly string DefaultText;

	private string text;

	public ConfigNode(string key, string defaultText)
	{
		Key = key;
		DefaultText = defaultText;
	}

	public ConfigNode(string key, bool defaultValue) : this(key, defaultValue.ToString())
	{
	}

	public ConfigNode(string key, int defaultValue) : this(key, defaultValue.ToString(System.Globalization.CultureInfo.InvariantCulture))
	{
	}

	public string Text
	{
		get { return string.IsNullOrEmpty(text) ? DefaultText : text; }
		set { text = value; }
	}

	public int IntValue
	{
		get { return int.Parse(Text, System.Globalization.CultureInfo.InvariantCulture); }
		set { Text = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
	}

	public bool BoolValue
	{
		get { return bool.Parse(Text); }
		set { Text = value.ToString(); }
	}

	/// <summary>
	/// Written as an element named after the key with the text in its first attribute; a node still
	/// at its default is not written.
	/// </summary>
	public string ToXml()
	{
		if (string.IsNullOrEmpty(text))
			return string.Empty;
		return "<" + Key + " value=\"" + SecurityElement.Escape(text) + "\"/>";
	}

	public void Load(XmlElement element)
	{
		text = element != null && element.Attributes.Count > 0 ? element.Attributes[0].Value : null;
	}
}

/// <summary>
/// A settings store: every public ConfigNode field of the subclass, kept as XML in one file.
/// </summary>
internal abstract class FileBackedStore
{
	private readonly object syncRoot = new object();

	private string filePath;

	public ConfigNode[] Nodes
	{
		get
		{
			return GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
				.Select(member => member.GetValue(this)).OfType<ConfigNode>().ToArray();
		}
	}

	/// <summary>
	/// Scope 1 is the machine-wide data folder, any other scope the user's.
	/// </summary>
	protected static string GetPath(int scope, string name)
	{
		var folder = Environment.GetFolderPath(scope == 1 ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData);
		return Path.Combine(folder, name);
	}

	/// <summary>
	/// Reads the file when it exists; the nodes keep their defaults otherwise.
	/// </summary>
	protected void ReadFile(int scope, string name)
	{
		lock (syncRoot)
		{
			filePath = GetPath(scope, name);
			if (File.Exists(filePath))
				ParseXml(File.ReadAllText(filePath));
		}
	}

	/// <summary>
	/// Reads the file, writing it with the defaults first when it does not exist yet.
	/// </summary>
	protected void EnsureFile(int scope, string name)
	{
		ReadFile(scope, name);
		if (!File.Exists(filePath))
			SaveFile();
	}

	public void ParseXml(string xml)
	{
		var root = SafeXmlDocument.Parse(xml).RootElement;
		foreach (var node in Nodes)
			node.Load(root[node.Key]);
	}

	public string ToXml()
	{
		return "<settings>" + string.Concat(Nodes.Select(node => node.ToXml())) + "</settings>";
	}

	public void SaveFile()
	{
		lock (syncRoot)
		{
			if (filePath == null)
				return;
			Directory.CreateDirectory(Path.GetDirectoryName(filePath));
			AtomicFileWriter.WriteAllTextAtomic(filePath, ToXml());
		}
	}
}

/// <summary>
/// Node names of the protection slots; slot n is stored under Names[n].
/// </summary>
internal static class SettingKeys
{
	public static readonly string[] Names = Enumerable.Range(0, 13).Select(i => "option" + i).ToArray();
}

internal sealed class JobRecord
{
	public static int DefaultHours = 24;
}

/// <summary>
/// A JSON object kept as Base64 text in a settings node.
/// </summary>
internal class EncodedObject
{
	public JObject Values = new JObject();

	protected static T Decode<T>(string text) where T : EncodedObject, new()
	{
		var result = new T();
		if (!string.IsNullOrEmpty(text))
			result.Values = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
		return result;
	}

	public string ToEncodedString()
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(Values.ToString(Newtonsoft.Json.Formatting.None)));
	}
}

internal sealed class AppSettings : EncodedObject
{
	public static AppSettings FromEncodedString(string text) => Decode<AppSettings>(text);
}

internal sealed class ProxyConfig : EncodedObject
{
	public static ProxyConfig FromEncodedString(string text) => Decode<ProxyConfig>(text);
}

/// <summary>
/// Timeout entries: each enabled entry of mode 0 sets the timeout of one slot in minutes.
/// </summary>
internal sealed class Document
{
	public Node[] Entries = Array.Empty<Node>();

	public static Document Parse(string text)
	{
		if (string.IsNullOrEmpty(text))
			return new Document();
		return new Document { Entries = JsonConvert.DeserializeObject<Node[]>(text) ?? Array.Empty<Node>() };
	}

	public string ToText() => JsonConvert.SerializeObject(Entries);
}

internal sealed class Node
{
	public bool IsEnabled;

	public int Mode;

	public int Slot;

	public double DurationMinutes;
}
