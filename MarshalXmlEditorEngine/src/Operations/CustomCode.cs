/*
 * Runs the public Perform method of a user-supplied class on each node. The assembly comes from
 * CustomLoader's cache, and a fresh instance is created for each node. Perform receives up to six
 * leading arguments and may add nodes to the list it is given; those nodes become the input of the
 * sub-operations. A bool true result marks the document modified.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;

namespace Marshal.XmlEditor.Engine.Operations
{
    public class CustomCode : Operation
    {
        private string _assemblyFile = string.Empty;
            [System.ComponentModel.DisplayName("Assembly file")]
            [System.ComponentModel.Description("Path to assembly containing the custom code to run.")]
                        [System.ComponentModel.Category("CustomCode")]
        public string AssemblyFile 
        { 
            get { return _assemblyFile; }
            set { _assemblyFile = value; }
        }
        
        private string _className = string.Empty;
                [System.ComponentModel.DisplayName("Class name")]
                [System.ComponentModel.Description("The name (including c# namespaces) of the class use. This class should contain a Perform method.")]
                [System.ComponentModel.Category("CustomCode")]
        public string ClassName
        { 
            get { return _className; }
            set { _className = value; }
        }

        private string _clientData = null;
                [System.ComponentModel.Description("Extra parameter passed to the Perform method. If not empty, the method signature should accept a string argument, ie a fourth argument.")]
                [System.ComponentModel.DisplayName("Client data")]
                [System.ComponentModel.Category("CustomCode")]
        public string ClientData
        { 
            get { return _clientData; }
            set { _clientData = value; }
        }

        /// <summary>
        /// Arguments, in order: node, the document's namespace manager, the result list,
        /// ClientData, the file's full path and the listener object. The list is cut to the
        /// method's parameter count, so Perform(XmlNode, XmlNamespaceManager, List&lt;XmlNode&gt;)
        /// gets the first three, while more than six parameters make GetRange throw. An empty
        /// ClassName returns an empty list, so no sub-operation runs.
        /// </summary>
        protected override List<System.Xml.XmlNode> Perform(XmlNode node, Document document)
        {
            List<XmlNode> extra = new List<XmlNode>();
            if (!string.IsNullOrEmpty(_className))
            {
                // CreateInstance returns null for a class name the assembly does not contain,
                // which skips the call.
                object obj = CustomLoader.Load(_assemblyFile).CreateInstance(_className);
                if (obj != null)
                {
                    MethodInfo mi = obj.GetType().GetMethod("Perform");
                    if (mi != null)
                    {
                        object result =
                            mi.Invoke(obj, new List<object> { node, document.Manager, extra, _clientData, document.Info.FullName, document.ListenerObject }.GetRange(0, mi.GetParameters().Length).ToArray());
                        // Only bool true marks the document modified; false, null or another type
                        // leaves the flag as it is, so edits made without returning true are saved
                        // only if something else marked the document.
                        if (result != null && result.GetType() == typeof(bool))
                        {
                            if ((bool)result == true) document.MarkAsModified();
                        }
                    }
                }
            }
            return extra;
        }

        /// <summary>
        /// assemblyFile and className are required; clientData is optional and stays null when
        /// absent.
        /// </summary>
        public override void Load(XmlNode node)
        {
            _assemblyFile = node.Attributes["assemblyFile"].Value;
            _className = node.Attributes["className"].Value;
            if (node.Attributes["clientData"] != null)
            {
                _clientData = node.Attributes["clientData"].Value;
            }
            base.Load(node);
        }

        public override void Save(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("CustomCode", Operation.configNamespaceUri);
            writer.WriteAttributeString("assemblyFile", _assemblyFile ?? string.Empty);
            writer.WriteAttributeString("className", _className ?? string.Empty);
            // Omitted when empty, so an empty ClientData reloads as null.
            if (!string.IsNullOrEmpty(_clientData))
            {
                writer.WriteAttributeString("clientData", _clientData);
            }
            base.Save(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return "CustomCode " + _className;
        }
    }
}
