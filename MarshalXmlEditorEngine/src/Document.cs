/*
 * Wraps one XML file while operations edit it. The constructor loads the file and builds a
 * namespace manager from the configured prefixes. Operations call MarkAsModified after changing
 * nodes, and SaveIfChanged or Dispose writes the file back. With ignoreChanges set, changes are
 * still tracked but never written.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Runtime.InteropServices;
using System.IO;

namespace Marshal.XmlEditor.Engine
{
    public class Document : IDisposable
    {
        protected Document() // Hide constructor for user
        {
        }

        public Document(FileInfo file, PrefixUriPairs namespaces, bool ignoreChanges, object listenerObject) // New
        {
            _file = file;
            _document = new XmlDocument();
            // A null resolver means external resources referenced by the file are not fetched
            // during Load.
            _document.XmlResolver = null;
            _document.Load(file.FullName);
            _manager = namespaces.GetNamespaceManager(_document);
            _ignoreChanges = ignoreChanges; // we need to ensure this has no effect on traversal result, so not to set _modified to true
            _listenerObject = listenerObject;
        }

        public bool Modified
        {
            get { return _modified; }
        }
        private bool _modified = false;

        public XmlNamespaceManager Manager 
        {
            get { return _manager; }
        }
        private XmlNamespaceManager _manager;

        public XmlDocument Doc 
        {
            get { return _document; }
        }

        public FileInfo Info
        {
            get { return _file; }
        }

        public object ListenerObject
        {
            get { return _listenerObject; }
        }

        public void MarkAsModified()
        {
            _modified = true;
        }

        /// <summary>
        /// The flag is cleared before saving, so a second call, such as Dispose after an explicit
        /// save, writes nothing; with ignoreChanges the flag is cleared without writing.
        /// </summary>
        public void SaveIfChanged()
        {
            if (_modified && _file != null && _document != null)
            {
                _modified = false;
                if (!_ignoreChanges)
                {
                    _document.Save(_file.FullName);
                }
            }
        }

        private FileInfo _file;
        private XmlDocument _document;
        private bool _ignoreChanges = false; // Makes saving operation silent
        private object _listenerObject = null;

        /// <summary>
        /// Because Dispose saves, a Document wrapped in using commits its edits whenever the block
        /// exits, including when an exception leaves it.
        /// </summary>
        public void Dispose() // Implements IDisposable
        {
            SaveIfChanged();
        }
    }
}
