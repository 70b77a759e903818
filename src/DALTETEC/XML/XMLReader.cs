/*
 * Parses an XML string with System.Xml and copies each element's name, attributes and child
 * elements into a tree of XMLNode objects under an extra root node.
 */
using System.Xml;

namespace DALTETEC.XML
{
	public class XMLReader
	{
		/// <summary>Parses a document; the returned node's first child is the document element.</summary>
		public XMLNode read (string xml)
		{
			XmlDocument document = new XmlDocument ();
			document.LoadXml (xml);
			XMLNode root = new XMLNode ();
			root.children.Add (Convert (document.DocumentElement));
			return root;
		}

		private static XMLNode Convert (XmlElement element)
		{
			XMLNode node = new XMLNode ();
			node.tagName = element.Name;
			foreach (XmlAttribute attribute in element.Attributes)
			{
				node.attributes[attribute.Name] = attribute.Value;
			}
			foreach (XmlNode child in element.ChildNodes)
			{
				// Text, comments and other non-element children are dropped, so element text
				// content is lost.
				XmlElement childElement = child as XmlElement;
				if (childElement != null)
				{
					node.children.Add (Convert (childElement));
				}
			}
			return node;
		}
	}
}
