/*
 * Enforces that a node's text matches a regular expression. Perform reads the element's InnerText,
 * the attribute's Value, or an empty string for other nodes. It then either passes the node
 * through unchanged as a one-item list or throws RequireNode.RequireException, so both require
 * checks surface failures as the same exception type. The pattern and the message persist in regex
 * and message attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Marshal.XmlEditor.Engine.Operations
{
    public class RequireValue : Operation
    {
        protected string _regex = String.Empty;
        protected string _message = "The value {1} doesn't match the regular expression {0}!";

        [Category("RequireValue")]
        [DisplayName("Regular expression")]
        [Description("Regular expression that the node value must match.")]
        public string RegExpression
        {
            get { return _regex; }
            set { _regex = value; }
        }

        [Category("RequireValue")]
        [DisplayName("Error message")]
        [Description("The error message thrown/sent if the node value doesn't match the expression. Use {0} or {1}, {2} or {3} to include the regular expression or current node value in the message.")]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        protected override List<XmlNode> Perform(XmlNode node, Document document)
        {
            string value = (node is XmlElement) ? (node as XmlElement).InnerText : (node is XmlAttribute) ? (node as XmlAttribute).Value : String.Empty;

            // The match is unanchored, so pattern \d accepts abc1. With the default message, value
            // abc and pattern ^\d+$ throw The value abc doesn't match the regular expression
            // ^\d+$!
            if (!Regex.Match(value, _regex).Success)
                throw new RequireNode.RequireException(String.Format(_message, _regex, value));

            return new List<XmlNode> { node };
        }

        public override void Load(XmlNode node)
        {
            // Both attributes are required; a missing one throws when its Value is read.
            _regex = node.Attributes["regex"].Value;
            _message = node.Attributes["message"].Value;
            base.Load(node);
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement("RequireValue", configNamespaceUri);
            writer.WriteAttributeString("regex", _regex ?? String.Empty);
            writer.WriteAttributeString("message", _message ?? String.Empty);
            base.Save(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return "RequireValue " + (_regex ?? String.Empty);
        }
    }
}
