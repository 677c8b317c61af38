/*
 * Wraps XmlDocument so that every load path first sets XmlResolver to null, which leaves DTDs and
 * external entities unresolved. The constructor is private, so instances come from FromXml, which
 * goes through the overridden LoadXml. RootElement and RootNodes read the loaded document's top
 * element and its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Configuration
{
    internal sealed class SafeXmlDocument : XmlDocument
    {
        public XmlElement RootElement
        {
            get
            {
                return base.DocumentElement;
            }
        }

        public System.Collections.Generic.IEnumerable<XmlNode> RootNodes
        {
            get
            {
                // RootElement is null until something has been loaded, so reading this property
                // before a load throws.
                return this.RootElement.ChildNodes.Cast<XmlNode>();
            }
        }

        private SafeXmlDocument() { }

        /// <summary>
        /// Create an instance of this class 
        /// with the XML defined by the XML string.
        /// </summary>
        /// <param name="x">String with valid Xml.</param>
        public static SafeXmlDocument FromXml(string x)
        {
            var _document = new SafeXmlDocument();
            _document.LoadXml(x);
            return _document;
        }

        public override void Load(string filename)
        {
            this.XmlResolver = null;
            base.Load(filename);
        }

        public override void Load(System.IO.Stream inStream)
        {
            this.XmlResolver = null;
            base.Load(inStream);            
        }

        public override void Load(System.IO.TextReader txtReader)
        {
            this.XmlResolver = null;
            base.Load(txtReader);
        }

        public override void Load(XmlReader reader)
        {
            this.XmlResolver = null;
            base.Load(reader);
        }

        public override void LoadXml(string xml)
        {
            this.XmlResolver = null;
            base.LoadXml(xml);
        }
    }
}
