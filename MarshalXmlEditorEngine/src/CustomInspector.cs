/*
 * Collects the assemblies that a configuration refers to, so that the classes usable as custom
 * code or listeners can be listed. Each assembly is loaded through CustomLoader and recorded once
 * per path, with paths compared case-insensitively. A load failure is kept as an entry holding the
 * exception message instead of an Assembly. The parameterless constructor seeds the list from
 * CustomLoader's cache, and the Configuration constructor adds the listener assembly and the
 * assembly of each CustomCode operation in the tree. CustomAssembly.ListClasses then checks each
 * class's public methods against the Perform, OptOut and listener signatures.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace Marshal.XmlEditor.Engine
{
    public class CustomInspector
    {
        public List<CustomAssembly> Customs
        {
            get { return _customs; }
        }

        public override string ToString()
        {
            return string.Format("{0} assemblies", _customs.Count.ToString());
        }

        /// <summary>
        /// Adds the assembly if it is new, then returns its entry, which may carry an Error instead
        /// of an assembly. A blank path adds nothing and returns null.
        /// </summary>
        public CustomAssembly Inspect(string assemblyFile)
        {
                AddAssembly(assemblyFile);
                return _customs.Find(
                    delegate(CustomAssembly ca)
                    {
                        return (string.Compare(ca.File, assemblyFile, true) == 0);
                    });
        }

        /// <summary>
        /// Walks the operation tree depth-first, so CustomCode operations nested at any depth
        /// contribute their assemblies.
        /// </summary>
        private void TraverseOp(Operation op)
        {
            if (op is Marshal.XmlEditor.Engine.Operations.CustomCode)
            {
                AddAssembly((op as Marshal.XmlEditor.Engine.Operations.CustomCode).AssemblyFile);
            }
            op.SubOperations.ForEach(
                delegate(Operation subOp)
                {
                    TraverseOp(subOp);
                });
        }

        /// <summary>
        /// The duplicate check compares whole path strings ignoring case, so "C:\x\A.dll" and
        /// "c:\X\a.dll" are one entry. A bare "A.dll" and a full path are two entries, even though
        /// CustomLoader returns the same cached Assembly for both. Any exception from loading
        /// becomes that entry's Error, so one bad path does not stop the others from being
        /// inspected.
        /// </summary>
        private void AddAssembly(string assemblyFile)
        {
            if (!string.IsNullOrWhiteSpace(assemblyFile) && _customs.Find(
                delegate(CustomAssembly ca)
                {
                    return (string.Compare(ca.File, assemblyFile, true) == 0);
                }) == null)
            {
                try
                {
                    _customs.Add(new CustomAssembly(assemblyFile,CustomLoader.Load(assemblyFile)));
                }
                catch (Exception ex)
                {
                    _customs.Add(new CustomAssembly(assemblyFile, ex.Message));
                }
            }
        }

        /// <summary>
        /// this() runs first, so cached assemblies come before those of the listener and the
        /// operations; the seeded entries carry the cache key, a bare file name, as File.
        /// </summary>
        public CustomInspector(Configuration config)
            : this() // Trickling down constructors
        {
            if (config.customListener != null && !string.IsNullOrEmpty(config.customListener.AssemblyFile))
            {
                AddAssembly(config.customListener.AssemblyFile);
            }
            config.RootOperations.ForEach(
                delegate(Operation op)
                {
                    TraverseOp(op);
                });
        }

        public CustomInspector() 
        {
            foreach (KeyValuePair<string, Assembly> ca in CustomLoader.customAssemblies)
            {
                AddAssembly(ca.Key);
            }
        }
        private List<CustomAssembly> _customs = new List<CustomAssembly>();

        public class CustomAssembly
        {
            private string _file;
            private Assembly _assembly;
            private string _error;

            public string File
            {
                get { return _file; }
            }

            public Assembly CodeAssembly
            {
                get { return _assembly; }
            }

            public string Error
            {
                get { return _error; }
            }

            /// <summary>
            /// For example "A.dll (C:\x\A.dll)".
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} ({1})", Path.GetFileName(_file), _file);
            }

            public CustomAssembly(string file, string error)
            {
                _file = file;
                _error = error;
            }

            public CustomAssembly(string file, Assembly assembly)
            {
                _file = file;
                _assembly = assembly;
            }

            /// <summary>
            /// Keeps only classes that have a qualifying Perform method or at least one OptOut or
            /// listener method.
            /// </summary>
            public List<CustomClass> ListClasses()
            {
                List<CustomClass> l = new List<CustomClass>();
                foreach (Type type in _assembly.GetTypes())
                {
                    if (type.IsClass)
                    {
                        CustomClass cc = new CustomClass(type);
                        if (cc.PerformMethod != null || cc.ListenerMethods.Count > 0)
                        {
                            l.Add(cc);
                        }
                    }
                }
                return l;
            }

            public class CustomClass
            {
                private Type _classType;
                private MethodInfo _performMethod;

                public Type ClassType
                {
                    get { return _classType; }
                }

                public MethodInfo PerformMethod
                {
                    get { return _performMethod; }
                }

                public List<MethodInfo> ListenerMethods
                {
                    get { return _listenerMethods; }
                }
                private List<MethodInfo> _listenerMethods = new List<MethodInfo>();

                public override string ToString()
                {
                    return string.Format("{0}", _classType.FullName);
                }

                /// <summary>
                /// Scans the class's public methods. When several Perform methods qualify, the
                /// first in GetMethods order wins, while each qualifying OptOut, Enter, Exit, Begin
                /// and End is kept. The list is then sorted by name, for example Begin, End, Enter,
                /// Exit, OptOut.
                /// </summary>
                public CustomClass(Type classType)
                {
                    _classType = classType;
                    new List<MethodInfo>(_classType.GetMethods()).ForEach(
                        delegate(MethodInfo mi)
                        {
                            if (IsPerformMethod(mi) && _performMethod == null) _performMethod = mi;
                            if (!_listenerMethods.Contains(mi))
                            {
                                if (IsOptOutMethod(mi) || IsListenerMethod(mi)) _listenerMethods.Add(mi);
                            }
                        });
                    _listenerMethods.Sort(delegate(MethodInfo l, MethodInfo r) { return string.Compare(l.Name, r.Name); });
                }

                protected CustomClass()
                {
                }

                /// <summary>
                /// Must return bool; its leading parameters are checked against the order in which
                /// CustomCode.Perform supplies its values.
                /// </summary>
                protected bool IsPerformMethod(MethodInfo mi)
                {
                    if (string.Compare(mi.Name, "Perform") != 0) return false;
                    if (mi.ReturnType != typeof(bool)) return false;
                    if (!ValidParameterList(mi, new Type[] {
                    typeof(XmlNode), 
                    typeof(XmlNamespaceManager),
                    typeof(List<XmlNode>),
                    typeof(string),  
                    typeof(string),  
                })) return false;
                    return true;
                }

                protected bool IsOptOutMethod(MethodInfo mi)
                {
                    if (string.Compare(mi.Name, "OptOut") != 0) return false;
                    if (mi.ReturnType != typeof(bool)) return false;
                    if (!ValidParameterList(mi, new Type[] {
                    typeof(string),  
                    typeof(string),  
                })) return false;
                    return true;
                }

                /// <summary>
                /// Must return void; Enter, Exit, Begin and End share one check of their first two
                /// parameters.
                /// </summary>
                protected bool IsListenerMethod(MethodInfo mi)
                {
                    if (string.Compare(mi.Name, "Enter") != 0 && string.Compare(mi.Name, "Exit") != 0 && string.Compare(mi.Name, "Begin") != 0 && string.Compare(mi.Name, "End") != 0) return false;
                    if (mi.ReturnType != typeof(void)) return false;
                    if (!ValidParameterList(mi, new Type[] {
                    typeof(string),  
                    typeof(string),  
                })) return false;
                    return true;
                }

                /// <summary>
                /// Checks only as many parameters as types are listed, and each parameter type must
                /// accept the supplied type: a parameter typed object accepts an XmlNode, but an
                /// XmlElement one does not. Parameters beyond the list go unchecked, and more than
                /// six rejects the method. Example: Perform(XmlNode, XmlNamespaceManager,
                /// List&lt;XmlNode&gt;, string, string, object) has six parameters, of which five
                /// are checked, matching the six values CustomCode passes.
                /// </summary>
                private bool ValidParameterList(MethodInfo mi, Type[] ptypes)
                {
                    ParameterInfo[] pis = mi.GetParameters();
                    if (pis.Length > 6) return false;
                    for (int os = 0; os < pis.Length && os < ptypes.Length; os++)
                    {
                        if (!pis[os].ParameterType.IsAssignableFrom(ptypes[os])) return false;
                    }
                    return true;
                }
            }
        }

    }
}
