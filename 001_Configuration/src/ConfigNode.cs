using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Configuration
{
    /// <summary>
    /// Nestable name-value object usefull for serializing settings as XML
    /// </summary>
    internal sealed class ConfigNode
    {
        private System.EventHandler valueChanged;
        public string Key;
        private string currentValue;
        public string defaultValue;

        /// <summary>
        /// Sets or gets the item value, falling back to the default value
        /// </summary>
        public string Value
        {
            // An empty stored value counts as unset, so setting "" makes the default show again.
            get => !string.IsNullOrEmpty(currentValue) ? currentValue : defaultValue;
            set
            {
                currentValue = value;
                // The event is raised on every assignment, even when the value does not change.
                valueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private readonly List<ConfigNode> children = new List<ConfigNode>();

        private ConfigNode()
        {
        }

        /// <summary>
        /// Initialize a new <see cref="ConfigNode"/> instace with an <see cref="object"/> value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public ConfigNode(string name, string value = null) : this()
        {
            this.Key = name;
            defaultValue = value;
        }

        /// <summary>
        /// Initialize a new <see cref="ConfigNode"/> instace with an boolean value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public ConfigNode(string name, bool value) : this()
        {
            this.Key = name;
            defaultValue = value.ToString();
        }

        /// <summary>
        /// Initialize a new <see cref="ConfigNode"/> instace with an integer value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public ConfigNode(string name, int value) : this()
        {
            this.Key = name;
            defaultValue = value.ToString();
        }

        /// <summary>
        /// Adds a child item, replacing a previous one in the same level with the same name
        /// </summary>
        /// <param name="child"></param>
        public void AddChild(ConfigNode child)
        {
            // Children without a key are dropped quietly.
            if (string.IsNullOrEmpty(child.Key))
                return;

            foreach (var existing in children)
            {
                if (existing.Key == child.Key)
                {
                    // Removing and then breaking right away keeps the foreach from touching the
                    // list after it changed; only the first duplicate goes.
                    children.Remove(existing);
                    break;
                }
            }

            children.Add(child);
        }

        /// <summary>
        /// Get a child item of <see cref="ConfigNode"/>
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ConfigNode FindChild(string name)
        {
            ConfigNode.NameMatcher matcher = new ConfigNode.NameMatcher();
            matcher._name = name;
            return children.Where(matcher.MatchesName).FirstOrDefault();
        }

        /// <summary>
        /// Sets or gets the item value
        /// </summary>
        public string Text
        {
            get => Value;
            set => Value = value;
        }

        /// <summary>
        /// Sets or gets the item value
        /// </summary>
        public int IntValue
        {
            // This throws FormatException if Value is not an integer and ArgumentNullException if
            // it and the default are both null.
            get => int.Parse(Value);
            set => Value = value.ToString();
        }

        /// <summary>
        /// Sets or gets the item value
        /// </summary>
        public bool BoolValue
        {
            get => bool.Parse(Value);
            set => Value = value.ToString();
        }

        /// <summary>
        /// Returns the XML representation of this instance of <see cref="ConfigNode"/>
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            // A node that has a value is written as an element with only that value, and its
            // children are left out; a node with neither value nor children writes nothing.
            if (!string.IsNullOrEmpty(Value))
            {
                return StringDecoder.dna(15685) + this.Key + StringDecoder.dna(15185) + System.Security.SecurityElement.Escape(Value) + StringDecoder.dna(15210);
            }
            else
            {
                if(children.Count > 0)
                    return StringDecoder.dna(15685) + this.Key + StringDecoder.dna(15202) + string.Join(null, children.Select(child => child.ToXml())) + StringDecoder.dna(15200) + this.Key + StringDecoder.dna(15202);

                return null;
            }
        }

        /// <summary>
        /// Load the instance with value from an XML <see cref="XmlNode"/>
        /// </summary>
        /// <param name="node"></param>
        public void Load(XmlNode node)
        {
            if(node == null)
            {
                this.Value = null;
            } else
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    // Only the first attribute is read, whatever its name. Child elements are
                    // ignored when any attribute is present.
                    this.Value = node.Attributes[0].InnerText;
                } else
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        // Each nested element becomes a child keyed by its element name; a later
                        // element with the same name replaces an earlier one.
                        ConfigNode child = new ConfigNode(childNode.Name);

                        child.Load(childNode);

                        this.AddChild(child);
                    }
                }
            }
        }

        private sealed class NameMatcher
        {
            public string _name;

            public NameMatcher()
            {
            }

            internal bool MatchesName(ConfigNode node)
            {
                return node.Key == _name;
            }
        }
    }
}
