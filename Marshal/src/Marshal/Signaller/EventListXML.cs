/*
 * Loads an events XML file, selects the event nodes with the definition's XPath, and hands each
 * node to a callback as an EventXML. EventXML reads identity, state, filter and parameter values
 * from its node using the definition's relative XPaths. It uses the shared namespace manager, in
 * which the definition's prefix stands for the root element's namespace. XMLUtility.GetString
 * turns whatever node an XPath selects into text.
 */
using System.Collections.Generic;
using System.Xml;

namespace Marshal.Signaller
{
    public abstract class XMLUtility
    {
        protected static string GetString(XmlNode n)
        {
            if (n == null) return null;
            // Null means nothing was selected. An element yields its inner text, an attribute its
            // value, and any other node kind an empty string.
            return (n is XmlElement) ? (n as XmlElement).InnerText : (n is XmlAttribute) ? (n as XmlAttribute).Value : "";
        }
    }
    public class EventListXML
    {
        public delegate void Send(EventXML ev);
        public class EventXML : XMLUtility
        {
            private string _identity;
            private string _state;
            private string _filter;
            public string Identity { get { return _identity; } }
            public string State { get { return _state; } }
            public string filter { get { return _filter; } }

            public Dictionary<string, string> Params { get { return _params; } }
            private Dictionary<string, string> _params = new Dictionary<string, string>();

            public EventXML(SignalDefinition definition, XmlNode n, XmlNamespaceManager nsMngr)
            {
                //EVT.Identity
                _identity = GetString(n.SelectSingleNode(definition.identity.xpath, nsMngr));
                
                //EVT.State
                if (!string.IsNullOrEmpty(definition.state.xpath))
                {
                    // State and filter stay null when their XPath is empty.
                    _state = GetString(n.SelectSingleNode(definition.state.xpath, nsMngr));
                }

                //EVT.Filter
                if (!string.IsNullOrEmpty(definition.filter.xpath))
                {
                    _filter = GetString(n.SelectSingleNode(definition.filter.xpath, nsMngr));
                }

                //EVT.Params
                definition.signal.parameters.ForEach((p) =>
                {
                    // A parameter with an XPath whose node is missing gets its fallback, while a
                    // parameter without an XPath takes its fixed value. A later parameter with the
                    // same name overwrites an earlier one.
                    _params[p.name] = p.xpath != null ? GetString(n.SelectSingleNode(p.xpath, nsMngr)) ?? p.fallback : p.value;
                });
            }
        }
        public static void Process(string eventFile, SignalDefinition definition, Send sendCallback)
        {
            XmlDocument doc = new XmlDocument();
            // With a null resolver, loading does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(eventFile);
            XmlNamespaceManager nsMngr = new XmlNamespaceManager(doc.NameTable);
            // Only the root element's namespace is registered, under the definition's prefix, so
            // the definition's XPaths can only name nodes in that namespace.
            nsMngr.AddNamespace(definition.prefix, doc.DocumentElement.NamespaceURI);
            var nodes = doc.DocumentElement.SelectNodes(definition.xpath, nsMngr);
            foreach (XmlNode node in nodes)
            {
                // The callback runs once per selected node, in document order.
                sendCallback(new EventXML(definition, node, nsMngr));
            }
        }
    }
}
