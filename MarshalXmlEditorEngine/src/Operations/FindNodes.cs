/*
 * Selects every node matching a configured XPath expression and hands them back as the operation's
 * result list. The expression is evaluated relative to the input node, using the document's
 * namespace manager. Load and Save round-trip the expression through an xpath attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;

namespace Marshal.XmlEditor.Engine.Operations
{
    public class FindNodes : Operation
    {
        private string _xpath = String.Empty;

        [Category("FindNodes"), DisplayName("XPath expression"), Description("XPath expression for finding a list of nodes.")]
        public string XPath
        {
            get { return _xpath; }
            set { _xpath = value; }
        }

        /// <summary>
        /// Copies the XmlNodeList into a List because Perform must return a list; an expression
        /// matching nothing yields an empty list rather than null.
        /// </summary>
        protected override List<XmlNode> Perform(XmlNode node, Document document)
        {
            List<XmlNode> nodes = new List<XmlNode>();

            foreach (XmlNode optionalNode in node.SelectNodes(_xpath, document.Manager))
                nodes.Add(optionalNode);

            return nodes;
        }

        public override void Load(XmlNode node)
        {
            _xpath = node.Attributes["xpath"].Value;
            base.Load(node);
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement("FindNodes", configNamespaceUri);
            writer.WriteAttributeString("xpath", _xpath ?? String.Empty);
            base.Save(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return "FindNodes " + _xpath;
        }
    }
}
