/*
 * Clears XmlResolver before every load path so external DTDs and entities in the input are not
 * resolved; with the constructor private, FromXml, which calls the overridden LoadXml, is the only
 * outside way to get one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

sealed class SafeXmlDocument : XmlDocument
{
    public XmlElement DocumentRoot => DocumentElement;
    /// <summary>
    /// Throws NullReferenceException if nothing has been loaded, since DocumentElement is then
    /// null.
    /// </summary>
    public IEnumerable<XmlNode> RootChildNodes => DocumentElement.ChildNodes.Cast<XmlNode>();
    SafeXmlDocument() { }

    public static SafeXmlDocument FromXml(string xml)
    {
        var document = new SafeXmlDocument();
        document.LoadXml(xml);
        return document;
    }

    public override void Load(string filename)
    {
        XmlResolver = null;
        base.Load(filename);
    }

    public override void Load(System.IO.Stream inStream)
    {
        XmlResolver = null;
        base.Load(inStream);
    }

    public override void Load(System.IO.TextReader txtReader)
    {
        XmlResolver = null;
        base.Load(txtReader);
    }

    public override void Load(XmlReader reader)
    {
        XmlResolver = null;
        base.Load(reader);
    }

    public override void LoadXml(string xml)
    {
        XmlResolver = null;
        base.LoadXml(xml);
    }
}
