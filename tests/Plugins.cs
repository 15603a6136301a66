using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Marshal.Tests
{
    /// <summary>A CustomCode plug-in: stamps each node with the client data and hands a new child to the steps below.</summary>
    public class StampPlugin
    {
        public bool Perform(XmlNode node, XmlNamespaceManager manager, List<XmlNode> extra, string clientData, string fileName)
        {
            var element = (XmlElement)node;
            element.SetAttribute("stamp", clientData + ":" + Path.GetFileName(fileName));
            extra.Add(element.AppendChild(node.OwnerDocument.CreateElement("child")));
            return true;
        }
    }

    /// <summary>A custom listener: writes each call to the log file that the client data names, and opts out of skip.xml.</summary>
    public class LogListener
    {
        public bool OptOut(string fileName, string log)
        {
            return Path.GetFileName(fileName) == "skip.xml";
        }

        public void Enter(string path, string log) { File.AppendAllText(log, "Enter " + Path.GetFileName(path) + "\n"); }
        public void Exit(string path, string log) { File.AppendAllText(log, "Exit " + Path.GetFileName(path) + "\n"); }
        public void Begin(string path, string log) { File.AppendAllText(log, "Begin " + Path.GetFileName(path) + "\n"); }
        public void End(string path, string log) { File.AppendAllText(log, "End " + Path.GetFileName(path) + "\n"); }
    }
}
