using System;
using System.Xml;
using HtmlAgilityPack;

namespace Pegasus.Web.Html
{
	/// <summary>
	/// An XmlReader over an HTML string. HtmlAgilityPack parses the markup, which is then read as
	/// well-formed XML; element and attribute names keep their case as written.
	/// </summary>
	public class HtmlReader : XmlNodeReader
	{
		/// <summary>
		/// Initializes a new instance of the HtmlReader class over the given HTML.
		/// </summary>
		public HtmlReader(string html) : base(Parse(html))
		{
		}

		private static XmlNode Parse(string html)
		{
			HtmlDocument htmlDocument = new HtmlDocument();
			htmlDocument.LoadHtml(html);
			XmlDocumentFragment fragment = new XmlDocument().CreateDocumentFragment();
			Copy(htmlDocument.DocumentNode, fragment);
			return fragment;
		}

		private static void Copy(HtmlNode source, XmlNode target)
		{
			XmlDocument document = target.OwnerDocument;
			foreach (HtmlNode child in source.ChildNodes)
			{
				switch (child.NodeType)
				{
					case HtmlNodeType.Element:
					{
						XmlElement element = document.CreateElement(child.OriginalName);
						foreach (HtmlAttribute attribute in child.Attributes)
						{
							element.SetAttribute(attribute.OriginalName, HtmlEntity.DeEntitize(attribute.Value));
						}
						target.AppendChild(element);
						Copy(child, element);
						break;
					}
					case HtmlNodeType.Text:
					{
						target.AppendChild(document.CreateTextNode(HtmlEntity.DeEntitize(((HtmlTextNode)child).Text)));
						break;
					}
					case HtmlNodeType.Comment:
					{
						// A DOCTYPE also parses as a comment node; only real comments are kept.
						string comment = ((HtmlCommentNode)child).Comment;
						if (comment.StartsWith("<!--") && comment.EndsWith("-->"))
						{
							target.AppendChild(document.CreateComment(comment.Substring(4, comment.Length - 7)));
						}
						break;
					}
				}
			}
		}
	}
}
