/*
 * Holds the batch settings (file filter, traversal switches, namespace prefixes, an optional
 * listener and the tree of root operations) and stores them as XML. Save writes a Configuration
 * element in Operation.configNamespaceUri, with attributes for the switches and pattern followed
 * by Namespaces, Listener and Operations children; each operation writes its own element through
 * Operation.Save. Load first resets each setting to its default and then reads the same layout
 * back, building operations through Operation.Create. The nested CustomListener uses reflection to
 * find Enter, Exit, Begin, End and OptOut on an instance created from an assembly that
 * CustomLoader supplies.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Marshal.XmlEditor.Engine
{
    public class Configuration
    {
        /// <summary>
        /// These System.ComponentModel attributes drive a property grid: Browsable(false) hides a
        /// member there, while Category, DisplayName and Description group and label the editable
        /// ones.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
    public string FileName
    {
        get { return _fileName;}
    }
    private string _fileName;

        [System.ComponentModel.Browsable(false)]
    public PrefixUriPairs Namespaces
    {
        get { return m_namespaces;  }
    }
    private PrefixUriPairs m_namespaces = new PrefixUriPairs();

        [System.ComponentModel.Browsable(false)]
    public List<Operation> RootOperations
    {
        get { return m_rootOperations;  }
    }
    private List<Operation> m_rootOperations = new List<Operation>();

            [System.ComponentModel.Category("File Filter")]
            [System.ComponentModel.Description("Only files matching this pattern will be processed. Use * as wildcard.")]
            [System.ComponentModel.DisplayName("Name pattern")]
    public string Pattern
    {
        get { return m_pattern; }
        set { m_pattern = value; }
    }
    /// <summary>
    /// Load restores this default when the file has no pattern attribute.
    /// </summary>
    private string m_pattern = "*.xml";

            [System.ComponentModel.DisplayName("Namespace Uri")]
            [System.ComponentModel.Category("File Filter")]
            [System.ComponentModel.Description("If set, an XML file processed if and only if its document element belongs to the specified namespace")]
    public string DocumentNamespace
    {
        get { return _documentNamespace; }
        set { _documentNamespace = value; }
    }
    private string _documentNamespace;

            [System.ComponentModel.Description("If set, an XML file is processed if and only if the name matches that of the directory in which it's stored, eg test.xml in directory test.")]
            [System.ComponentModel.Category("File Filter")]
            [System.ComponentModel.DisplayName("AIP only")]
    public bool aipOnly
    {
        get { return _aipOnly; }
        set { _aipOnly = value; }
    }
    private bool _aipOnly;

            [System.ComponentModel.DisplayName("No recursion")]
            [System.ComponentModel.Category("Traversal settings")]
            [System.ComponentModel.Description("If set, only files found in the root folder will be considered, i.e. the sub-folder tree will not be traversed.")]
    public bool Flat
    {
        get { return _flat; }
        set { _flat = value; }
    }
    private bool _flat;

            [System.ComponentModel.Category("Traversal settings")]
            [System.ComponentModel.DisplayName("Ignore changes")]
            [System.ComponentModel.Description("If set to true, no changes will be made to the XML file and all changes are dropped on completion. If set to false (default), all changes to the XML are made persistent by updating the original XML file on disk.")]
    public bool IgnoreChanges
    {
        get { return _ignoreChanges; }
        set { _ignoreChanges = value; }
    }
    private bool _ignoreChanges;

            /// <summary>
            /// ExpandableObjectConverter lets the grid unfold the listener's own properties beneath
            /// this entry.
            /// </summary>
            [System.ComponentModel.DisplayName("Custom listener")]
            [System.ComponentModel.Category("Traversal settings")]
            [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
            [System.ComponentModel.Description("Specify custom code listening to the traversal of the file system during batch processing.")]
    public CustomListener customListener
    {
        get { return _customListener; }
        set { _customListener = value; }
    }
    private CustomListener _customListener = new CustomListener();

    /// <summary>
    /// Holds where the listener class lives and an optional string that is passed to its methods.
    /// The instance the calls go to is created only by the copy constructor, so a listener filled
    /// through the setters or by Configuration.Load calls nothing until it is copied.
    /// </summary>
    public class CustomListener
    {
        public CustomListener()
        {
        }

        /// <summary>
        /// Copies the three settings and, when both names are set, loads the assembly through the
        /// CustomLoader cache and creates the class by name. A null copyFrom gives an empty
        /// listener, and a class name that the assembly does not contain leaves _code null, so
        /// every call is then skipped.
        /// </summary>
        public CustomListener(CustomListener copyFrom)
        {
            if (copyFrom != null)
            {
                _assemblyFile = copyFrom.AssemblyFile;
                _className = copyFrom.ClassName;
                _clientData = copyFrom.ClientData;
                if (IsSpecified())
                    _code = CustomLoader.Load(_assemblyFile).CreateInstance(_className);
            }
        }
        private string _assemblyFile = string.Empty;
                [System.ComponentModel.DisplayName("Assembly file")]
                [System.ComponentModel.Category("CustomListener")]
                [System.ComponentModel.Description("Path to assembly containing the custom listener to use.")]
        public string AssemblyFile 
        { 
            get { return _assemblyFile; }
            set { _assemblyFile = value; }
        }

        private string _className = string.Empty;
                [System.ComponentModel.DisplayName("Class name")]
                [System.ComponentModel.Category("CustomListener")]
                [System.ComponentModel.Description("The name (including c# namespaces) of the class use. This class could contain an OptOut method or any the methods Enter, Exit, Begin or End.")]
        public string ClassName 
        { 
            get { return _className; }
            set { _className = value; }
        }

        private object _code = null;
        private string _clientData = null;
                [System.ComponentModel.DisplayName("Client data")]
                [System.ComponentModel.Category("CustomListener")]
                [System.ComponentModel.Description("Extra parameter passed to the methods. If not empty, the method signature should accept a 2nd string argument.")]
        public string ClientData
        { 
            get { return _clientData; }
            set { _clientData = value; }
        }

        /// <summary>
        /// Both names must be non-empty; if either is missing, no instance is created.
        /// </summary>
        public bool IsSpecified()
        {
            return (!string.IsNullOrEmpty(_assemblyFile) && !string.IsNullOrEmpty(_className));
        }

        public object GetCodeObject()
        {
            return _code;
        }

        public override string ToString()
        {
            return _className;
        }

        /// <summary>
        /// Calls the public OptOut with as many leading arguments as it declares: one parameter
        /// gets the file name, and two get the file name and ClientData. Only a returned bool true
        /// yields true. No instance, no OptOut method, or a false or non-bool result all yield
        /// false. A method with more than two parameters makes GetRange throw.
        /// </summary>
        public bool OptOut(string fileName)
        {
            if (_code != null)
            {
                System.Reflection.MethodInfo mi = _code.GetType().GetMethod("OptOut");
                if (mi != null)
                {
                    object result =
                        mi.Invoke(_code, new List<object> { fileName, _clientData }.GetRange(0, mi.GetParameters().Length).ToArray());
                    if (result != null && result.GetType() == typeof(bool))
                    {
                        if ((bool)result == true) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps ENTER to Enter, EXIT to Exit, PROCESSING to Begin and PROCESSED to End. It passes
        /// as many leading arguments as the method declares, taken from the cursor's
        /// Current.FullName, ClientData and the cursor itself. Any other state, or a class without
        /// that method, calls nothing.
        /// </summary>
        public void TraverseCallback(Traverse.Cursor cursor)
        {
            if (_code != null)
            {
                System.Reflection.MethodInfo mi = null;
                switch (cursor.State)
                {
                    case Traverse.Cursor.ECursorState.ENTER:
                        mi = _code.GetType().GetMethod("Enter");
                        break;
                    case Traverse.Cursor.ECursorState.EXIT:
                        mi = _code.GetType().GetMethod("Exit");
                        break;
                    case Traverse.Cursor.ECursorState.PROCESSING:
                        mi = _code.GetType().GetMethod("Begin");
                        break;
                    case Traverse.Cursor.ECursorState.PROCESSED:
                        mi = _code.GetType().GetMethod("End");
                        break;
                }
                if (mi != null)
                {
                    mi.Invoke(_code, new List<object> { cursor.Current.FullName, _clientData, cursor }.GetRange(0, mi.GetParameters().Length).ToArray());
                }
            }
        }
    }

    /// <summary>
    /// A null argument keeps the earlier file name, so Save() rewrites the file that was last
    /// loaded or saved.
    /// </summary>
    public void Save(string fileName = null)
    {
        _fileName = fileName ?? _fileName;

        System.Xml.XmlTextWriter writer = new XmlTextWriter(_fileName, System.Text.Encoding.UTF8);
        try
        {
            writer.Formatting = Formatting.Indented;

            writer.WriteStartDocument();

                // The root's attributes are written without a namespace, which matches the
                // unprefixed "@..." lookups in Load.
                writer.WriteStartElement("Configuration", Operation.configNamespaceUri);
            // bool.TrueString is "True", and bool.Parse in Load accepts it regardless of case.
            writer.WriteAttributeString("aipOnly", _aipOnly ? bool.TrueString : bool.FalseString); 
            writer.WriteAttributeString("flat", _flat ? bool.TrueString : bool.FalseString); 
            // Omitted when empty, so Load leaves the field null and an empty string does not
            // survive a round trip.
            if (!string.IsNullOrEmpty(_documentNamespace))
            {
                writer.WriteAttributeString("documentNamespace", _documentNamespace); 
            }
            writer.WriteAttributeString("pattern", m_pattern); 

            writer.WriteStartElement("Namespaces", Operation.configNamespaceUri);
            {
                m_namespaces.ForEach(
                        delegate(string prefix, string uri)
                        {
                            writer.WriteStartElement("PrefixUriPair", Operation.configNamespaceUri);
                            writer.WriteAttributeString("prefix", prefix);
                            writer.WriteAttributeString("uri", uri);
                            writer.WriteEndElement();
                        });
            }
            writer.WriteEndElement();

            if (_customListener != null)
            {
                writer.WriteStartElement("Listener", Operation.configNamespaceUri);
                writer.WriteAttributeString("assemblyFile", _customListener.AssemblyFile);
                writer.WriteAttributeString("className", _customListener.ClassName);
                // Omitted when empty, so an empty ClientData reloads as null.
                if (!string.IsNullOrEmpty(_customListener.ClientData))
                {
                    writer.WriteAttributeString("clientData", _customListener.ClientData);
                }
                writer.WriteEndElement();
            }

                writer.WriteStartElement("Operations", Operation.configNamespaceUri);
            // Each root operation writes its own element, and through Operation.Save its
            // sub-operations, so the whole tree nests inside Operations.
            foreach (Operation operation in m_rootOperations)
            {
                operation.Save(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.WriteEndDocument();

            writer.Flush();
        }
        finally
        {
            // Closed even when writing fails, so the file is not left locked.
            writer.Close();
        }
    }

    /// <summary>
    /// Resetting everything first stops values from a previously loaded file from surviving when
    /// the new file lacks an attribute or element. m_namespaces is replaced by a new object while
    /// m_rootOperations is cleared in place. A reference taken earlier from Namespaces therefore
    /// keeps the old pairs, while one taken from RootOperations sees the new contents.
    /// </summary>
    public void Load(string fileName)
    {
        _fileName = fileName;

        m_namespaces = new PrefixUriPairs();
        m_rootOperations.Clear();
        m_pattern = "*.xml";

        _aipOnly = false;
        _documentNamespace = null;
        _flat = false;
        _ignoreChanges = false;
        _customListener = new CustomListener();

        XmlDocument document = new XmlDocument();
        // With a null XmlResolver, external resources referenced by the file are not resolved.
        document.XmlResolver = null;
        document.Load(_fileName);

        XmlNamespaceManager m = new XmlNamespaceManager(document.NameTable);
        // The prefix p binds the configuration namespace for the element paths below; the root's
        // attributes carry no namespace and are selected without a prefix.
        m.AddNamespace("p", Operation.configNamespaceUri);

        if (document.DocumentElement.SelectSingleNode("@aipOnly", m) != null)
        {
            _aipOnly = bool.Parse(document.DocumentElement.SelectSingleNode("@aipOnly", m).Value);
        }
        if (document.DocumentElement.SelectSingleNode("@flat", m) != null)
        {
            _flat = bool.Parse(document.DocumentElement.SelectSingleNode("@flat", m).Value);
        }
        if (document.DocumentElement.SelectSingleNode("@documentNamespace", m) != null)
        {
            _documentNamespace = document.DocumentElement.SelectSingleNode("@documentNamespace", m).Value;
        }
        if (document.DocumentElement.SelectSingleNode("@pattern", m) != null)
        {
            m_pattern = document.DocumentElement.SelectSingleNode("@pattern", m).Value;
        }

        // "//" matches PrefixUriPair elements anywhere in the file, not only under Namespaces.
        // Each one needs both a prefix and a uri attribute, because a missing attribute gives a
        // null node and reading its Value fails.
        foreach (XmlNode prefixUri in document.DocumentElement.SelectNodes("//p:PrefixUriPair", m))
        {
            m_namespaces.PrefixNS.Add(prefixUri.SelectSingleNode("@prefix", m).Value, prefixUri.SelectSingleNode("@uri", m).Value);
        }

            // Only a direct Listener child of the root is read; any attribute it lacks keeps the
            // default from the fresh CustomListener created above.
            XmlNode customListener = document.DocumentElement.SelectSingleNode("p:Listener", m);
            if (customListener != null)
            {
                if (customListener.Attributes["assemblyFile"] != null )
                    _customListener.AssemblyFile = customListener.Attributes["assemblyFile"].Value;
                if (customListener.Attributes["className"] != null)
                    _customListener.ClassName = customListener.Attributes["className"].Value;
                if (customListener.Attributes["clientData"] != null)
                    _customListener.ClientData = customListener.Attributes["clientData"].Value;
            }

            XmlNode operations = document.DocumentElement.SelectSingleNode("p:Operations", m);
            if (operations != null)
            {
                // Comments, whitespace and other non-element children are skipped; each element
                // becomes an operation whose class is chosen from its local name in
                // Operation.Create.
                foreach (XmlNode node in operations.ChildNodes)
                {
                    if (node is XmlElement)
                    {
                        m_rootOperations.Add(Operation.Create(node));
                    }
                }
            }
        }
    }
}
