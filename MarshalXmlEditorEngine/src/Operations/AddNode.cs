/*
 * Adds an attribute or child element named NodeName to each element it receives and hands the new
 * node to its sub-operations, so they can act on it. Input that is not an element is left alone
 * and yields no nodes. Settings round-trip through the nodeName and nodeType attributes of an
 * AddNode element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;

namespace Marshal.XmlEditor.Engine.Operations
{
    public class AddNode : Operation
    {
        private string _nodeName = string.Empty;
                [System.ComponentModel.DisplayName("Node name")]
                [System.ComponentModel.Category("AddNode")]
                [System.ComponentModel.Description("Name of node to add.")]
        public string NodeName
        {
            get { return _nodeName; }
            set { _nodeName = value; }
        }

                [System.ComponentModel.Category("AddNode")]
                [System.ComponentModel.DisplayName("Node type")]
                [System.ComponentModel.Description("Type of node.")]
            public ENodeType NodeType
            {
                get { return _nodeType; }
                set { _nodeType = value; }
            }
            private ENodeType _nodeType;

        public enum ENodeType { ATTRIBUTE, ELEMENT }

        /// <summary>
        /// Example: for &lt;a xmlns="u"/&gt; with NodeName "b" and ELEMENT, the result is &lt;a
        /// xmlns="u"&gt;&lt;b/&gt;&lt;/a&gt;, with b in the parent's namespace. With ATTRIBUTE, an
        /// empty attribute is created from the name alone. The document is marked modified whenever
        /// the input is an element.
        /// </summary>
        protected override List<System.Xml.XmlNode> Perform(XmlNode node, Document document)
        {
            List<XmlNode> extra = new List<XmlNode>();
            if (node is XmlElement)
            {
                if (_nodeType == ENodeType.ATTRIBUTE)
                {
                    XmlAttribute attribute = node.OwnerDocument.CreateAttribute(_nodeName);
                    node.Attributes.Append(attribute);
                    extra.Add(attribute);
                }
                else
                {
                    XmlNode element = node.OwnerDocument.CreateElement(_nodeName, node.NamespaceURI);
                    node.AppendChild(element);
                    extra.Add(element);
                }
                document.MarkAsModified();
            }
            return extra;
        }

        /// <summary>
        /// Both attributes are required. nodeType is parsed ignoring case, so "element" and
        /// "ELEMENT" both work, and an unknown name throws.
        /// </summary>
        public override void Load(System.Xml.XmlNode node)
        {
            _nodeName = node.Attributes["nodeName"].Value;
            _nodeType = (ENodeType)Enum.Parse(typeof (ENodeType), node.Attributes["nodeType"].Value, true);
            base.Load(node);
        }

        public override void Save(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("AddNode", Operation.configNamespaceUri);
            writer.WriteAttributeString("nodeName", _nodeName ?? string.Empty);
            // Writes the enum name, such as "ELEMENT", which Load parses back.
            writer.WriteAttributeString("nodeType", _nodeType.ToString());
            base.Save(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return "AddNode " + _nodeType.ToString() + ": " + _nodeName;
        }
    }
}
