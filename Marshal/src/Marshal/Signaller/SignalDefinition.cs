/*
 * Loads an XML definition file into read-only objects: the root element's name, xpath, database
 * and prefix attributes, a filter with its own attributes and child parameters, identity and state
 * parameters, and a signal with a url or job and its own parameters. The constructor does all
 * parsing once, and each nested class reads the attributes of the element it is handed, relative
 * to that element, with the same namespace manager. Child elements that are absent still yield
 * objects with null fields and empty lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Marshal.Signaller
{
    /// <summary>
    /// Every field is set only in the constructor and exposed through getter-only properties, so an
    /// instance does not change after loading.
    /// </summary>
    public class SignalDefinition : XMLUtility, IXPathValue
    {
        private string _name;
        private string _xpath;
        private string _database;
        private string _prefix;
        private Filter _filter;  

        public string name { get { return _name; } }
        public string xpath { get { return _xpath; } }
        public string database { get { return _database; } }
        public string prefix { get { return _prefix; } }
        public Filter filter { get { return _filter; } }
        public Parameter identity { get { return _identity; } }
        public Parameter state { get { return _state; } }
        public Signal signal { get { return _signal; } }


        private Parameter _identity;
        private Parameter _state;
        private Signal _signal;

        public override string ToString()
        {
            return _name ?? "no event";
        }

        public SignalDefinition(string definitionFile)
        {
            var definition = new XmlDocument();
            // Setting the resolver to null stops Load from fetching external DTDs or entities that
            // the file refers to.
            definition.XmlResolver = null;
            definition.Load(definitionFile);
            var ns = new XmlNamespaceManager(definition.NameTable);
            // XPath needs a prefix to match elements in a namespace, so every query below uses
            // "p:" bound to whatever namespace the root element is in.
            ns.AddNamespace("p", definition.DocumentElement.NamespaceURI);
            _name = SignalDefinition.GetString(definition.SelectSingleNode("/p:event/@name", ns));
            _xpath = SignalDefinition.GetString(definition.SelectSingleNode("/p:event/@xpath", ns));
            _database = SignalDefinition.GetString(definition.SelectSingleNode("/p:event/@database", ns));
            _prefix = SignalDefinition.GetString(definition.SelectSingleNode("/p:event/@prefix", ns));            
            // A child query can return null; the nested constructors then return early, so these
            // four objects exist even when the element is missing.
            _filter = new Filter(definition.SelectSingleNode("/p:event/p:filter", ns), ns);
            _identity = new Parameter(definition.SelectSingleNode("/p:event/p:identity", ns), ns);
            _state = new Parameter(definition.SelectSingleNode("/p:event/p:state", ns), ns);
            _signal = new Signal(definition.SelectSingleNode("/p:event/p:signal", ns), ns);            
        }

        public class Parameter : XMLUtility, IXPathValue
        {

            private string _name;
            private string _xpath;
            private string _fallback;
            private string _value;            

            public string name { get { return _name; } }
            public string xpath { get { return _xpath; } }
            public string fallback { get { return _fallback; } }
            public string value { get { return _value; } }

            public override string ToString()
            {
                // Shows the xpath when present and the literal value otherwise: an element with
                // name "id" and value "7" but no xpath prints "id=7".
                return String.Format("{0}={1}", _name ?? "", _xpath ?? _value ?? "");
            }

            public Parameter(XmlNode el, XmlNamespaceManager nsMngr)
            {
                // A missing element leaves all four fields null instead of throwing.
                if (el == null)
                    return;
                _name = SignalDefinition.GetString(el.SelectSingleNode("@name", nsMngr));
                _xpath = SignalDefinition.GetString(el.SelectSingleNode("@xpath", nsMngr));
                _fallback = SignalDefinition.GetString(el.SelectSingleNode("@fallback", nsMngr));
                _value = SignalDefinition.GetString(el.SelectSingleNode("@value", nsMngr));                
            }
        }
                    
        /// <summary>
        /// A filter is itself a parameter: the base constructor reads the filter element's own
        /// attributes, then its direct p:parameter children are added in document order.
        /// </summary>
        public class Filter : Parameter
        {     
            public List<Parameter> parameters { get { return _parameters; } }
            /// <summary>
            /// Initialized at declaration, so the list is empty, not null, when the element is
            /// missing.
            /// </summary>
            private List<Parameter> _parameters = new List<Parameter>();

            public Filter(XmlNode el, XmlNamespaceManager nsMngr)
                :base(el, nsMngr)
            {
                if (el == null)
                    return;
                foreach (XmlNode node in el.SelectNodes("p:parameter", nsMngr))
                    _parameters.Add(new Parameter(node, nsMngr));
            }

        }

        public class Signal : XMLUtility
        {
            private string _name;
            private string _url;
            private string _job;

            public string name { get { return _name; } }
            public string url { get { return _url; } }
            public string job { get { return _job; } }
            public List<Parameter> parameters { get { return _parameters; } }
            private List<Parameter> _parameters = new List<Parameter>();

            public override string ToString()
            {
                // Prefers url over job; with neither set, the text "not armed" is returned.
                return _url ?? _job ?? "not armed";
            }

            public Signal(XmlNode el, XmlNamespaceManager nsMngr)
            {
                if (el == null)
                    return;
                _name = SignalDefinition.GetString(el.SelectSingleNode("@name", nsMngr));
                _url = SignalDefinition.GetString(el.SelectSingleNode("@url", nsMngr));
                _job = SignalDefinition.GetString(el.SelectSingleNode("@job", nsMngr));
                // Only direct p:parameter children are read, in document order.
                foreach (XmlNode node in el.SelectNodes("p:parameter", nsMngr))
                    _parameters.Add(new Parameter(node, nsMngr));
            }

        }

    }

    /// <summary>
    /// Lets code read the xpath of a definition, parameter or filter through one type; Signal does
    /// not implement it.
    /// </summary>
    public interface IXPathValue
    {
        String xpath { get; }
    }
}
