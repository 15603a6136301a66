/*
 * Asserts that an XPath expression, evaluated relative to the input node, finds a number of nodes
 * within a configured range. Perform returns the found nodes when the count fits and throws
 * RequireException with a formatted message otherwise. A MaxOccurances of null means there is no
 * upper bound. Load and Save map the settings to xpath, minOccurances, maxOccurances and message
 * attributes, and RequireValue reuses the nested exception type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;

namespace Marshal.XmlEditor.Engine.Operations
{
    public class RequireNode : Operation
    {
        public class RequireException : Exception
        {
            public RequireException( string message )
                : base(message)
            {
            }
        }

        protected string _xpath;
        protected uint _minOccurances = 1;
        protected uint? _maxOccurances = 1;
        protected string _message = "The number of occurances of {0} is {1} which is outside the valid range {2}..{3}!";

        [Category("RequireNode"), DisplayName("XPath expression"), Description("XPath expression for finding the required nodes.")]
        public string XPath
        {
            get { return _xpath; }
            set { _xpath = value; }
        }

        [Category("RequireNode"), DisplayName("Min occurances"), Description("The minimal number of allowed occurances of the specified xpath.")]
        public uint MinOccurances
        {
            get { return _minOccurances; }
            set { _minOccurances = value; }
        }

        [Category("RequireNode"), DisplayName("Max occurances"), Description("The maximal number of allowed occurances of the specified xpath. Leave empty to allow any number.")]
        public uint? MaxOccurances
        {
            get { return _maxOccurances; }
            set { _maxOccurances = value; }
        }

        [Category("RequireNode"), DisplayName("Error message"), Description("The error message thrown/sent if required nodes aren't found. Use {0}, {1}, {2} or {3} to include the xpath expression, the number of nodes found or the min requirement and max requirement respectively in the message.")]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        protected override List<XmlNode> Perform(XmlNode node, Document document)
        {
            List<XmlNode> nodes = new List<XmlNode>();

            foreach (XmlNode optionalNode in node.SelectNodes(_xpath, document.Manager))
                nodes.Add(optionalNode);

            // Example: xpath //item with min 1 and max 1 finding zero nodes throws The number of
            // occurances of //item is 0 which is outside the valid range 1..1! With max null only
            // the minimum is checked, and the missing maximum prints as N.
            if (nodes.Count < _minOccurances || (_maxOccurances.HasValue && nodes.Count > _maxOccurances.Value))
                throw new RequireException(String.Format(_message, _xpath ?? String.Empty, nodes.Count, _minOccurances, (_maxOccurances.HasValue ? _maxOccurances.Value.ToString() : "N")));

            return nodes;
        }

        public override void Load(XmlNode node)
        {
            _xpath = node.Attributes["xpath"].Value;
            _minOccurances = UInt32.Parse(node.Attributes["minOccurances"].Value);

            // A missing or empty attribute, or the wildcard values *, N and n, all mean unbounded;
            // any other text must parse as an unsigned integer or UInt32.Parse throws.
            if (node.Attributes["maxOccurances"] != null &&
                !String.IsNullOrEmpty(node.Attributes["maxOccurances"].Value) &&
                node.Attributes["maxOccurances"].Value != "*" &&
                node.Attributes["maxOccurances"].Value != "N" &&
                node.Attributes["maxOccurances"].Value != "n")
            {
                _maxOccurances = UInt32.Parse(node.Attributes["maxOccurances"].Value);
            }
            else
            {
                _maxOccurances = null;
            }

            // Unlike maxOccurances, the xpath, minOccurances and message attributes are required;
            // a missing one makes the indexer return null and the Value access throw.
            _message = node.Attributes["message"].Value;

            base.Load(node);
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement("RequireNode", configNamespaceUri);
            writer.WriteAttributeString("xpath", _xpath ?? String.Empty);
            writer.WriteAttributeString("minOccurances", _minOccurances.ToString());

            // The attribute is omitted when unbounded, which Load reads back as null, so the round
            // trip preserves an open range.
            if (_maxOccurances.HasValue)
                writer.WriteAttributeString("maxOccurances", _maxOccurances.Value.ToString());

            writer.WriteAttributeString("message", _message ?? String.Empty);

            base.Save(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            // Min and max both zero reads as a forbidden node; otherwise the range is shown, e.g.
            // RequireNode 1..N //item for min 1 with no maximum.
            if (_maxOccurances.HasValue && _maxOccurances.Value == 0 && _minOccurances == 0)
                return String.Format("RequireNode not existing {0}", _xpath);
            else
                return String.Format("RequireNode {1}..{2} {0}", _xpath, _minOccurances, _maxOccurances.HasValue ? _maxOccurances.ToString() : "N");
        }
    }
}
