/*
 * Copies a value from another node into the input node. Perform resolves an XPath relative to the
 * input node and takes the source's attribute value or element InnerText. It combines that with
 * the target's current value through a format string, writes the result back and marks the
 * document modified. The input node is always returned as a one-item list, and Load and Save keep
 * the expression and the format in xpath and format attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;

namespace Marshal.XmlEditor.Engine.Operations
{
    public class SetXPath : Operation
    {
        private string _xpath = String.Empty;
        private string _format = "{0}";

        [Category("SetXPath"), DisplayName("XPath expression"), Description("XPath expression for finding an element or attribute whose value is assigned to the input node.")]
        public string XPath
        {
            get { return _xpath; }
            set { _xpath = value; }
        }

        [Category("SetXPath"), DisplayName("Result format"), Description("Format for combining the xpath result with the current value. The symbol {0} is replaced with the xpath result and {1} is replaced with the current nide value. For instance, use {1}{0} to append the xpath value.")]
        public string Format
        {
            get { return _format; }
            set { _format = value; }
        }

        protected override List<XmlNode> Perform(XmlNode node, Document document)
        {
            // Only the first match is used. When nothing matches, or the match is neither an
            // attribute nor an element (a text node, for instance), the target stays unchanged and
            // the document is not marked.
            XmlNode source = node.SelectSingleNode(_xpath, document.Manager);

            if (source is XmlAttribute)
            {
                if (node is XmlElement)
                {
                    (node as XmlElement).InnerText = String.Format(_format ?? String.Empty, (source as XmlAttribute).Value, (node as XmlElement).InnerText);
                    document.MarkAsModified();
                }
                else if (node is XmlAttribute)
                {
                    (node as XmlAttribute).Value = String.Format(_format ?? String.Empty, (source as XmlAttribute).Value, (node as XmlAttribute).Value);
                    document.MarkAsModified();
                }
            }
            else if (source is XmlElement)
            {
                if (node is XmlElement)
                {
                    (node as XmlElement).InnerText = String.Format(_format ?? String.Empty, (source as XmlElement).InnerText, (node as XmlElement).InnerText);
                    document.MarkAsModified();
                }
                else if (node is XmlAttribute)
                {
                    (node as XmlAttribute).Value = String.Format(_format ?? String.Empty, (source as XmlElement).InnerText, (node as XmlAttribute).Value);
                    document.MarkAsModified();
                }
            }

            return new List<XmlNode> { node };
        }

        public override void Load(XmlNode node)
        {
            _xpath = node.Attributes["xpath"].Value;

            // The format attribute is optional; when it is absent the field keeps its current
            // value, which on a fresh instance is the default {0}.
            if (node.Attributes["format"] != null)
                _format = node.Attributes["format"].Value;

            base.Load(node);
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement("SetXPath", configNamespaceUri);
            writer.WriteAttributeString("xpath", _xpath ?? String.Empty);
            writer.WriteAttributeString("format", _format ?? String.Empty);
            base.Save(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return "SetXPath " + _xpath;
        }
    }
}
