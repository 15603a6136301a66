/*
 * Removes the given node from the tree, taking an attribute off its owning element and any other
 * node off its parent. The parent is returned for later operations, and the operation has no
 * settings of its own to load or save.
 */
using System.Collections.Generic;
using System.Xml;

namespace Marshal.XmlEditor.Engine.Operations
{
	public class DeleteNode : Operation
	{
		#region Operation interface

		protected override List<XmlNode> Perform(XmlNode node, Document document)
		{
			var res = new List<XmlNode>();
			if (node is XmlAttribute)
			{
				// The parent is captured before removal, because after removal OwnerElement and
				// ParentNode are null.
				res.Add((node as XmlAttribute).OwnerElement);
				(node as XmlAttribute).OwnerElement.RemoveAttributeNode((node as XmlAttribute));
			}
			else
			{
				res.Add(node.ParentNode);
				node.ParentNode.RemoveChild(node);
			}
			document.MarkAsModified();
			return res;
		}

		#endregion

		#region Load and save

		public override void Load(XmlNode node)
		{
			base.Load(node);
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement("DeleteNode", configNamespaceUri);
			base.Save(writer);
			writer.WriteEndElement();
		}

		#endregion

		public override string ToString()
		{
			return "DeleteNode";
		}
	}
}
