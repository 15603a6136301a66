/*
 * Overwrites an element's text or an attribute's value with a format string in which {0} stands
 * for the old value, and flags the document as modified. It then defers to the base Perform for
 * its result. Other node types are left untouched and do not mark the document.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;

namespace Marshal.XmlEditor.Engine.Operations
{
    public class SetConstant : Operation
    {
        private string _constantValue = String.Empty;

        [Category("SetConstant"), DisplayName("Value"), Description("Constant string value to be assigned to the node. If the string contains the symbol {0} this will be replaced with the current node value.")]
        public string ConstantValue
        {
            get { return _constantValue; }
            set { _constantValue = value; }
        }

        protected override List<XmlNode> Perform(XmlNode node, Document document)
        {
            // Example: value [{0}] on an element with text 7 yields [7]; setting InnerText
            // replaces any child elements with a single text node. Literal braces must be doubled,
            // or String.Format throws FormatException.
            if (node is XmlElement)
            {
                (node as XmlElement).InnerText = String.Format(_constantValue ?? String.Empty, (node as XmlElement).InnerText);
                document.MarkAsModified();
            }
            else if (node is XmlAttribute)
            {
                (node as XmlAttribute).Value = String.Format(_constantValue ?? String.Empty, (node as XmlAttribute).Value);
                document.MarkAsModified();
            }

            return base.Perform(node, document);
        }

        public override void Load(XmlNode node)
        {
            _constantValue = node.Attributes["constantValue"].Value;
            base.Load(node);
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement("SetConstant", configNamespaceUri);
            writer.WriteAttributeString("constantValue", _constantValue ?? String.Empty);
            base.Save(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return "SetConstant " + _constantValue;
        }
    }
}
