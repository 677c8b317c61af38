/*
 * Stores a named tree node that carries a string value with a fallback default, or a set of child
 * nodes keyed by name, and moves it to and from XML. Value returns the assigned text unless that
 * text is null or empty, in which case it returns DefaultValue; every set raises Changed. The
 * typed properties parse and format through Value. ToXml emits a value element when Value is
 * non-empty and otherwise nests the children's XML. ReadXml takes a node's first attribute as the
 * value or recurses into its child nodes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;

#endregion

public class ConfigNode
{
    /// <summary>
    /// Backing delegate for Changed. It is updated only through the compare-exchange loops below.
    /// </summary>
    private EventHandler changedHandler;
    public string Name;
    private string assignedValue;
    public string DefaultValue;

    /// <summary>
    /// Kept unique by Name through AddOrReplaceChild.
    /// </summary>
    private readonly List<ConfigNode> children = new List<ConfigNode>();

    private ConfigNode()
    {
    }

    public ConfigNode(string key, string valueStr)
    {
        Name = key;
        DefaultValue = valueStr;
    }

    public ConfigNode(string key, bool value)
    {
        Name = key;
        DefaultValue = value.ToString();
    }

    public ConfigNode(string key, int value)
    {
        Name = key;
        DefaultValue = value.ToString();
    }

    public event EventHandler Changed
    {
        add
        {
            EventHandler eventHandler;
            // Combines from a snapshot and swaps only if the field still holds that snapshot.
            // Otherwise it retries, so a concurrent subscribe or unsubscribe is never lost.
            var value2 = changedHandler;
            do
            {
                eventHandler = value2;
                var e2 = (EventHandler) Delegate.Combine(eventHandler, value);
                value2 = System.Threading.Interlocked.CompareExchange(ref changedHandler, e2, eventHandler);
            } while (value2 != eventHandler);
        }
        remove
        {
            EventHandler eventHandler;
            var value2 = changedHandler;
            do
            {
                eventHandler = value2;
                var e2 = (EventHandler) Delegate.Remove(eventHandler, value);
                value2 = System.Threading.Interlocked.CompareExchange(ref changedHandler, e2, eventHandler);
            } while (value2 != eventHandler);
        }
    }

    public string Value
    {
        // Assigning null or an empty string reverts to the default, so an empty string cannot
        // override a non-empty default.
        get => !string.IsNullOrEmpty(assignedValue) ? assignedValue : DefaultValue;
        set
        {
            assignedValue = value;
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // check and the call.
            var eventHandler = changedHandler;
            // Raised on every set, even when the new value equals the old one.
            eventHandler?.Invoke(this, EventArgs.Empty);
        }
    }

    public void AddOrReplaceChild(ConfigNode settingNode)
    {
        // Nodes without a name are silently ignored.
        if (string.IsNullOrEmpty(settingNode.Name))
            return;

        // Removes only the first child with the same name. The break also matters because removing
        // from the list and then continuing the enumeration would throw.
        foreach (var s in children.Where(s => s.Name == settingNode.Name))
        {
            children.Remove(s);
            break;
        }

        // The replacement is appended, so it moves to the end of the child order.
        children.Add(settingNode);
    }

    public ConfigNode FindChild(string key)
    {
        // Returns null when no child has this name.
        return children.Where(sn => sn.Name == key).FirstOrDefault();
    }

    public string Text
    {
        get => Value;
        set => Value = value;
    }

    public int IntValue
    {
        // Throws when Value is null or not numeric. For example, a default of "0" parses to 0.
        get => int.Parse(Value);
        set => Value = value.ToString();
    }

    public long LongValue
    {
        get => long.Parse(Value);
        set => Value = value.ToString();
    }

    public bool BoolValue
    {
        get => bool.Parse(Value);
        set => Value = value.ToString();
    }

    public string ToXml()
    {
        // A non-empty value wins, and the node's children are then not written.
        if (!string.IsNullOrEmpty(Value))
            return ex.GetString(28552) + Name + ex.GetString(28554) + SecurityElement.Escape(Value) + ex.GetString(28559);
        // Returns null for a node with neither a value nor children. string.Join treats null
        // entries as empty, so such children vanish from the parent's output.
        return children.Count > 0
            ? ex.GetString(28552) + Name + ex.GetString(28532) + string.Join(null, children.Select(setting => setting.ToXml())) + ex.GetString(28534) +
              Name + ex.GetString(28532)
            : null;
    }

    public void ReadXml(XmlNode valueNode)
    {
        if (valueNode == null)
        {
            // Clearing the assigned value makes Value fall back to DefaultValue.
            Value = null;
            return;
        }

        if (valueNode.Attributes != null && valueNode.Attributes.Count > 0)
        {
            // Only the first attribute is read. Any further attributes and the child nodes are
            // ignored.
            Value = valueNode.Attributes[0].InnerText;
            return;
        }

        foreach (XmlNode childValueNode in valueNode.ChildNodes)
        {
            // Each child starts with no default, is filled recursively, and replaces an existing
            // child of the same name. Children absent from the XML are kept.
            var setting = new ConfigNode(childValueNode.Name, (string) null);
            setting.ReadXml(childValueNode);
            AddOrReplaceChild(setting);
        }
    }
}
