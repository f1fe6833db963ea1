// Stand-in for NanoXML, a small XML reader: a document's root node, a node's name, attributes and
// child elements. Parsing hands on to System.Xml; malformed text throws XmlException.
using System.Collections.Generic;
using System.Xml.Linq;

namespace NanoXML
{
    public class NanoXMLDocument
    {
        public NanoXMLDocument(string xmlString)
        {
            RootNode = new NanoXMLNode(XDocument.Parse(xmlString).Root);
        }

        public NanoXMLNode RootNode { get; }
    }

    public class NanoXMLNode
    {
        private readonly XElement element;

        internal NanoXMLNode(XElement element)
        {
            this.element = element;
            var subNodes = new List<NanoXMLNode>();
            foreach (XElement child in element.Elements())
                subNodes.Add(new NanoXMLNode(child));
            SubNodes = subNodes;
        }

        public string Name
        {
            get { return element.Name.LocalName; }
        }

        public IEnumerable<NanoXMLNode> SubNodes { get; }

        /// <summary>The attribute of that name, or null when the node has none.</summary>
        public NanoXMLAttribute GetAttribute(string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? null : new NanoXMLAttribute(attribute.Value);
        }
    }

    public class NanoXMLAttribute
    {
        internal NanoXMLAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
