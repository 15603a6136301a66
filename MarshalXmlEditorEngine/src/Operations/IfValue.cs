/*
 * Filters nodes by a regular expression: Perform reads the node's text, tests it against the
 * pattern, and returns the node only when the outcome equals the Matches flag, otherwise an empty
 * list. Load and Save keep the pattern and the flag in regex and matches attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Marshal.XmlEditor.Engine.Operations
{
    public class IfValue : Operation
    {
        protected string _regex = String.Empty;
        protected bool _matches = true;
        
        [Category("IfValue"), DisplayName("Regular expression"), Description("Regular expression to check against.")]
        public string RegExpression
        {
            get { return _regex; }
            set { _regex = value; }
        }

        [Category("IfValue")]
        [DisplayName("Should match")]
        [Description("If set to true, the node is returned if its value matches the expression. When false, the node is returned if the value doesn't match.")]
        public bool Matches
        {
            get { return _matches; }
            set { _matches = value; }
        }

        protected override List<XmlNode> Perform(XmlNode node, Document document)
        {
            // Elements contribute InnerText (all descendant text concatenated) and attributes
            // their Value; any other node type is tested as an empty string.
            string value = (node is XmlElement) ? (node as XmlElement).InnerText : (node is XmlAttribute) ? (node as XmlAttribute).Value : String.Empty;

            // Example: pattern ^\d+$ and text 42 give Success true, so with Matches true the node
            // is kept and with Matches false it is dropped. Regex.Match finds a match anywhere, so
            // an empty pattern always succeeds.
            if( Regex.Match(value, _regex).Success == _matches )
                return new List<XmlNode> { node };
            else
                return new List<XmlNode> { };
        }

        public override void Load(XmlNode node)
        {
            _regex = node.Attributes["regex"].Value;
            _matches = Boolean.Parse(node.Attributes["matches"].Value);
            base.Load(node);
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement("IfValue", configNamespaceUri);
            writer.WriteAttributeString("regex", _regex ?? String.Empty);
            writer.WriteAttributeString("matches", _matches ? Boolean.TrueString : Boolean.FalseString);
            base.Save(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return "IfValue " + (_matches ? "match " : "doesn't match ") + (_regex ?? String.Empty);
        }
    }
}
