/*
 * A named settings node that either holds a string value, falling back to a default, or holds
 * named child settings, and converts to and from XML. Load fills the node from an XmlNode, taking
 * the first attribute as the value or recursing into child elements. ToXml writes either a value
 * element or a wrapper around the children's output. Every assignment through Value or Text raises
 * Changed, including those made by Load.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Linq;
using System.Xml;

internal sealed partial class Setting
{
	public string Name;

	/// <summary>
	/// Null or empty means unset, and the getter then returns DefaultValue.
	/// </summary>
	private string currentValue;

	public string DefaultValue;

	/// <summary>
	/// Kept unique by Name, because AddChild replaces any entry with the same name.
	/// </summary>
	private readonly List<Setting> children = new List<Setting>();

	public event EventHandler Changed;

	public string Value
	{
		get
		{
			if (string.IsNullOrEmpty(currentValue))
			{
				return DefaultValue;
			}
			return currentValue;
		}
		set
		{
			currentValue = value;
			// Fires even when the new value equals the old one.
			Changed?.Invoke(this, EventArgs.Empty);
		}
	}

	private Setting()
	{

	}

	public Setting(string name, string defaultValue = null)
	{
		Name = name;
		DefaultValue = defaultValue;
	}

	/// <summary>
	/// Stored as "True" or "False", which bool.Parse in BoolValue reads back.
	/// </summary>
	public Setting(string name, bool defaultValue)
	{
		Name = name;
		DefaultValue = defaultValue.ToString();
	}

	public Setting(string name, int defaultValue)
	{
		Name = name;
		DefaultValue = defaultValue.ToString();
	}

	public void AddChild(Setting child)
	{
		// Children without a name are dropped.
		if (string.IsNullOrEmpty(child.Name))
		{
			return;
		}
		using (var enumerator = children.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				var current = enumerator.Current;
				if (current.Name == child.Name)
				{
					// Breaking right after Remove means MoveNext never runs on the changed list,
					// so the enumerator does not throw.
					children.Remove(current);
					break;
				}
			}
		}
		// The replacement goes to the end, so a re-added child moves behind its siblings.
		children.Add(child);
	}

	public string Text
	{
		get
		{
			return Value;
		}
		set
		{
			Value = value;
		}
	}

	public int IntValue
	{
		get
		{
			// Parses the effective value, default included; text that is missing or not a number
			// throws.
			return int.Parse(Value);
		}
	}

	public bool BoolValue
	{
		get
		{
			return bool.Parse(Value);
		}
	}

	public string ToXml()
	{
		// The effective value takes precedence, so a setting that has a default is always written
		// as a value and its children are never written.
		if (!string.IsNullOrEmpty(Value))
		{
			return StringTable.bj(60448) + Name + StringTable.bj(60482) + SecurityElement.Escape(Value) + StringTable.bj(60605);
		}
		if (children.Count > 0)
		{
			return StringTable.bj(60448) + Name + StringTable.bj(60784) + string.Join(null, children.Select(child => child.ToXml())) + StringTable.bj(60769) + Name + StringTable.bj(60784);
		}
		// When neither a value nor children exist, string.Join in the parent treats this null as
		// empty, so the node disappears from the output.
		return null;
	}

	public void Load(XmlNode node)
	{
		if (node == null)
		{
			// A missing node clears the stored value, so reads fall back to DefaultValue.
			Value = null;
			return;
		}
		if (node.Attributes != null && node.Attributes.Count > 0)
		{
			// Only the first attribute is read, whatever its name.
			Value = node.Attributes[0].InnerText;
			return;
		}
		foreach (XmlNode xmlNode in node.ChildNodes)
		{
			var child = new Setting(xmlNode.Name);
			child.Load(xmlNode);
			AddChild(child);
		}
	}
}
