/*
 * Base of the edit operations, which form a tree: each operation works on a node and passes its
 * resulting nodes to its sub-operations. Create maps a configuration element's local name to a
 * class in the Operations namespace, and Load recurses into that element's children. Save writes
 * the sub-operations inside the element that each subclass opens. Operations() lists the available
 * classes through reflection, and Create(Type) instantiates one with default settings.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Marshal.XmlEditor.Engine
{
    public abstract class Operation
    {
        public static string configNamespaceUri = "http://selvoro.com/Marshal.XmlEditor/Configuration";

        private const string _operationsNamespace = "Marshal.XmlEditor.Engine.Operations.";

        [System.ComponentModel.Browsable(false)]
        public List<Operation> SubOperations
        {
            get { return _subOperations; }
        }
        protected List<Operation> _subOperations = new List<Operation>();

        /// <summary>
        /// Runs depth-first: for each node that Perform returns, every sub-operation runs with its
        /// own subtree before the next node is processed. Example: nodes n1 and n2 with
        /// sub-operations A and B run A(n1), B(n1), A(n2), B(n2). An empty result runs no
        /// sub-operations.
        /// </summary>
        public void Run(XmlNode node, Document document)
        {
            Perform(node, document).ForEach(
                delegate(XmlNode n)
                {
                    _subOperations.ForEach(
                        delegate(Operation op)
                        {
                            op.Run(n, document);
                        });
                });
        }

        /// <summary>
        /// The default passes the input node through, so sub-operations act on the same node.
        /// </summary>
        protected virtual List<XmlNode> Perform(XmlNode node, Document document)
        {
            return new List<XmlNode>(new XmlNode[] { node });
        }

        /// <summary>
        /// Writes only the sub-operations. A subclass opens its own element, writes its attributes,
        /// calls this and then closes the element, so the children nest inside it.
        /// </summary>
        public virtual void Save(System.Xml.XmlWriter writer)
        {
            SubOperations.ForEach(
                delegate(Operation subOp)
                {
                    subOp.Save(writer);
                });
        }

        public virtual void Load(System.Xml.XmlNode node)
        { 
            if (node is XmlElement)
            {
                foreach (XmlNode child in (node as XmlElement).ChildNodes)
                {
                    if (child is XmlElement)
                    {
                        _subOperations.Add(Operation.Create(child));
                    }
                }
            }
        }

        /// <summary>
        /// A "FindNode" element is read as FindNodes. The type is looked up by full name in the
        /// executing assembly, because the assembly name is null. An element with no matching class
        /// throws, and the new instance's Load reads its attributes and sub-operations.
        /// </summary>
        static public Operation Create(System.Xml.XmlNode node)
        {
            string operationName = node.LocalName;
            if (operationName == "FindNode") // this operation was changed to FindNodes
            {
                operationName = "FindNodes";
            }
            Operation operation = (Operation)System.Activator.CreateInstance(null, _operationsNamespace + operationName).Unwrap();
            operation.Load(node);
            return operation;
        }

        static private List<Type> _operationTypes = null;
        /// <summary>
        /// Built once and then cached: classes in this assembly whose full name starts with the
        /// Operations namespace and that derive from Operation, sorted by short name.
        /// </summary>
        static public List<Type> Operations()
        {
            if (_operationTypes == null)
            {
                _operationTypes = new List<Type>();
                foreach (Type type in System.Reflection.Assembly.GetExecutingAssembly().GetTypes())
                {
                    if (type.IsClass && type.FullName.StartsWith(_operationsNamespace) && type.IsSubclassOf(typeof(Operation)))
                    {
                        _operationTypes.Add(type);
                    }
                }
                _operationTypes.Sort(
                    delegate(Type l, Type r)
                    {
                        return (string.Compare(l.Name, r.Name));
                    });
            }
            return _operationTypes;
        }

        /// <summary>
        /// Requires a public parameterless constructor; the instance starts with default settings
        /// and no sub-operations.
        /// </summary>
        static public Operation Create(Type operationType)
        {
            return (Operation)Activator.CreateInstance(operationType);
        }

    }
}
