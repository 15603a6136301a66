/*
 * Holds prefix-to-namespace-URI mappings and turns them into an XmlNamespaceManager bound to a
 * given document's name table, so XPath queries can resolve the prefixes.
 */
using System.Collections.Generic;
using System.Xml;

namespace Marshal.XmlEditor.Engine
{
    public class PrefixUriPairs
    {
        private Dictionary<string, string> _prefixNS = new Dictionary<string, string>();

        public Dictionary<string, string> PrefixNS
        {
            get { return _prefixNS; }
        }

        public XmlNamespaceManager GetNamespaceManager(XmlDocument doc)
        {
            XmlNamespaceManager nsMngr = new XmlNamespaceManager(doc.NameTable);

            ForEach(delegate(string prefix, string nsUri)
            {
                nsMngr.AddNamespace(prefix, nsUri);
            });

            return nsMngr;
        }

        public delegate void ForEachNS(string prefix, string nsUri);

        public void ForEach(ForEachNS callback)
        {
            foreach (var ns in _prefixNS)
                callback(ns.Key, ns.Value);
        }

        public PrefixUriPairs()
        {
        }

        public PrefixUriPairs(params string[] prefixNS)
        {
            // Arguments are consumed as prefix, URI pairs: ("a", "urn:a", "b") adds only a, and a
            // repeated prefix makes Dictionary.Add throw ArgumentException.
            for (int i = 0; i < prefixNS.Length - 1; i += 2)
                _prefixNS.Add(prefixNS[i], prefixNS[i + 1]);
        }
    }
}
