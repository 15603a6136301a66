/*
 * Reads and rewrites a filter XML file made of Parameter elements that carry Key and Value
 * attributes in the root element's namespace. The constructor loads the file and binds the prefix
 * ppp to that namespace, which every XPath here depends on. GetSignalDefinition returns the file
 * path stored under the key SignalDefinition. UpdateFilter writes the next filter value and the
 * filter's parameters into the loaded document, then saves it back to the same file.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;

namespace Marshal.Signaller
{
    public class FilterXML
    {
        private XmlNamespaceManager _nsMngr;
        private string _filterFile;
        private XmlDocument _doc = new XmlDocument();
        

        public FilterXML(string filterFile)
        {
            this._filterFile = filterFile;
            _doc.XmlResolver = null;
            _doc.Load(_filterFile);
            _nsMngr = new XmlNamespaceManager(_doc.NameTable);
            _nsMngr.AddNamespace("ppp", _doc.DocumentElement.NamespaceURI);
        }

        public string GetSignalDefinition() {
            XmlNode n = _doc.SelectSingleNode("//ppp:Parameter[@ppp:Key='SignalDefinition']/@ppp:Value", _nsMngr);
            // Throws when the key is absent or no file exists at the stored path.
            if (n == null || n.Value == null || !File.Exists(n.Value)) throw new Exception("Signal definition missing!");
            return n.Value;
        }

        protected static void SetParameter(XmlDocument doc, XmlNamespaceManager nsMngr, string name, string value)
        {
            // An empty name or a null value leaves the document unchanged, so a parameter whose
            // value and fallback are both null is skipped.
            if (!string.IsNullOrEmpty(name) && value != null)
            {
                // Searches the whole document and takes the first Parameter with this key.
                var attr = doc.DocumentElement.SelectSingleNode("//ppp:Parameter[@ppp:Key='" + name + "']/@ppp:Value", nsMngr);
                if (attr != null)
                {
                    (attr as XmlAttribute).Value = value;
                }
                else
                {
                    // A key that is not yet present gets a new Parameter, appended as the last
                    // child of the root element in the root's namespace.
                    XmlElement el = doc.CreateElement("ppp:Parameter", doc.DocumentElement.NamespaceURI);
                    XmlAttribute key = doc.CreateAttribute("ppp:Key", doc.DocumentElement.NamespaceURI);
                    XmlAttribute val = doc.CreateAttribute("ppp:Value", doc.DocumentElement.NamespaceURI);
                    key.Value = name; val.Value = value;
                    el.Attributes.Append(key); el.Attributes.Append(val);
                    doc.DocumentElement.AppendChild(el);
                }
            }
        }
        public void UpdateFilter(SignalDefinition.Filter filter, string nextFilterValue)
        {
            // For example, a null nextFilterValue writes the filter's fallback under the filter's
            // name.
            SetParameter(_doc, _nsMngr, filter.name, nextFilterValue ?? filter.fallback);
            filter.parameters.ForEach((p) =>
            {
                SetParameter(_doc, _nsMngr, p.name, p.value??p.fallback);
            });
            // The file is written once, after all parameters are set.
            _doc.Save(_filterFile);
        }
    }
}
