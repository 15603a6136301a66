/*
 * Acts as a filter in the operation chain. It counts the nodes its XPath selects relative to the
 * given node and passes that node on only when the count lies between the minimum and the maximum,
 * both inclusive. A null maximum means there is no upper limit. Load and Save keep the settings as
 * attributes, where an empty, missing, "*", "N" or "n" maximum means unbounded.
 */
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;

namespace Marshal.XmlEditor.Engine.Operations
{
	public class IfNode : Operation
	{
        private string _xpath = string.Empty;
        protected uint _minOccurances = 1;
        /// <summary>
        /// The defaults 1..1 require exactly one match.
        /// </summary>
        protected uint? _maxOccurances = 1;

        [Description("XPath expression for finding a list of nodes.")]
        [DisplayName("XPath expression")]
        [Category("IfNode")]
        public string XPath
        {
            get { return _xpath; }
            set { _xpath = value; }
        }

        [Description("In order for the condition to be true, the xpath must result in at least this number of nodes.")]
        [DisplayName("Min occurances")]
        [Category("IfNode")]
        public uint MinOccurances
        {
            get { return _minOccurances; }
            set { _minOccurances = value; }
        }

        [Description("In order for the condition to be true, the xpath must result in no more than this number of nodes.")]
        [DisplayName("Max occurances")]
        [Category("IfNode")]
        public uint? MaxOccurances
        {
            get { return _maxOccurances; }
            set { _maxOccurances = value; }
        }

        #region Operation interface

        protected override List<XmlNode> Perform(XmlNode node, Document document)
        {
            int count = node.SelectNodes(_xpath, document.Manager).Count;
            // With 0..0 the node passes only when nothing matches. With 1 and no maximum it passes
            // when at least one node matches. Otherwise an empty list stops the chain for this
            // node.
            if ( (count >= _minOccurances) && (!_maxOccurances.HasValue || (count <= _maxOccurances.Value)) )
                return new List<XmlNode>() { node };
            return new List<XmlNode>();
        }

        #endregion

        #region Load and save

        public override void Load(XmlNode node)
        {
            // The xpath and minOccurances attributes are required, and minOccurances must parse as
            // a non-negative integer.
            _xpath = node.Attributes["xpath"].Value;
            _minOccurances = uint.Parse(node.Attributes["minOccurances"].Value);
            if ( (node.Attributes["maxOccurances"] != null) && (!string.IsNullOrEmpty(node.Attributes["maxOccurances"].Value)) &&
                (node.Attributes["maxOccurances"].Value != "*") &&
                (node.Attributes["maxOccurances"].Value != "N") &&
                (node.Attributes["maxOccurances"].Value != "n"))
                _maxOccurances = uint.Parse(node.Attributes["maxOccurances"].Value);
            else
                _maxOccurances = null;
            base.Load(node);
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement("IfNode", configNamespaceUri);
            writer.WriteAttributeString("xpath", _xpath ?? string.Empty);
            writer.WriteAttributeString("minOccurances", _minOccurances.ToString());
            // An unbounded maximum is left out entirely, which Load reads back as null.
            if (_maxOccurances.HasValue)
                writer.WriteAttributeString("maxOccurances", _maxOccurances.Value.ToString());
            base.Save(writer);
            writer.WriteEndElement();
        }

        #endregion

        public override string ToString()
        {
            // The 0..0 range is shown as a "doesn't exist" test. Any other range is shown as
            // min..max, with N for no maximum, as in IfNode 1..N followed by the XPath.
            if (this._maxOccurances.HasValue && this._maxOccurances.Value == 0 && 
                this._minOccurances == 0 )
                return string.Format("IfNode doesn't exist {0}", _xpath);
            else
                return string.Format("IfNode {1}..{2} {0}", _xpath, _minOccurances, _maxOccurances.HasValue ? _maxOccurances.ToString() : "N");
        }
    }
}
