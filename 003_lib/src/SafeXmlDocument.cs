/*
 * An XmlDocument whose every load path first clears the XmlResolver, so external resources the
 * input refers to, such as DTDs or external entities, are not fetched. Instances come only from
 * Parse, since the class is sealed and its constructor private, and Parse loads through the
 * overridden LoadXml.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

internal sealed class SafeXmlDocument : XmlDocument
{
	public XmlElement RootElement
	{
		get
		{
			return base.DocumentElement;
		}
	}

	public IEnumerable<XmlNode> RootNodes
	{
		get
		{
			// Enumerates the root element's direct children lazily, including text and comment
			// nodes.
			return from XmlNode _child in this.RootElement.ChildNodes
			select _child;
		}
	}

	private SafeXmlDocument()
	{
	}

	public static SafeXmlDocument Parse(string xml)
	{
		SafeXmlDocument document = new SafeXmlDocument();
		document.LoadXml(xml);
		return document;
	}

	public override void Load(string filename)
	{
		base.XmlResolver = null;
		base.Load(filename);
	}

	public override void Load(Stream inStream)
	{
		base.XmlResolver = null;
		base.Load(inStream);
	}

	public override void Load(TextReader txtReader)
	{
		base.XmlResolver = null;
		base.Load(txtReader);
	}

	public override void Load(XmlReader reader)
	{
		base.XmlResolver = null;
		base.Load(reader);
	}

	public override void LoadXml(string xml)
	{
		base.XmlResolver = null;
		base.LoadXml(xml);
	}
}
