/*
 * Replaces a node's text with one capture group of a regular expression match. Perform extracts
 * the element's InnerText or the attribute's Value and matches it; on success it writes the chosen
 * group back and marks the document modified. The node is returned as a one-item list whether or
 * not anything changed. Load and Save store the pattern and the group index in regex and group
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Marshal.XmlEditor.Engine.Operations
{
    public class SetRegex : Operation
    {
        private string _regex = String.Empty;
        private int _group = 0;

        [Category("SetRegex"), DisplayName("Regular expression"), Description("Regular expression applied to the value of the input element or attribute.")]
        public string RegExpression
        {
            get { return _regex; }
            set { _regex = value; }
        }

        [Category("SetRegex"), DisplayName("Group index"), Description("The index of the group in the regular expression that contains the result. Group index 0 is the result of the entire expression. The result replaces the current value of the input element or attribute.")]
        public int GroupIndex
        {
            get { return _group; }
            set { _group = value; }
        }

        protected override List<XmlNode> Perform(XmlNode node, Document document)
        {
            string value = (node is XmlElement) ? (node as XmlElement).InnerText : (node is XmlAttribute) ? (node as XmlAttribute).Value : String.Empty;
            Match match = Regex.Match(value, _regex);

            // All three checks must pass before writing: the match succeeded, the index exists,
            // and that group actually captured. Example: pattern (\d+)px with group 1 turns 12px
            // into 12; on text auto, or with group 2, the value stays as it was.
            if (match.Success && match.Groups.Count > _group && match.Groups[_group].Success)
            {
                if (node is XmlElement)
                {
                    (node as XmlElement).InnerText = match.Groups[_group].Value;
                    document.MarkAsModified();
                }
                else if (node is XmlAttribute)
                {
                    (node as XmlAttribute).Value = match.Groups[_group].Value;
                    document.MarkAsModified();
                }
            }

            return new List<XmlNode> { node };
        }

        public override void Load(XmlNode node)
        {
            _regex = node.Attributes["regex"].Value;
            // The group attribute is required and must parse as an Int32.
            _group = Int32.Parse(node.Attributes["group"].Value);
            base.Load(node);
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement("SetRegex", configNamespaceUri);
            writer.WriteAttributeString("regex", _regex ?? String.Empty);
            writer.WriteAttributeString("group", _group.ToString());
            base.Save(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return "SetRegex " + _regex;
        }
    }
}
