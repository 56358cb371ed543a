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
			HtmlDocument Html = new HtmlDocument();
			Html.LoadHtml(html);
			XmlDocumentFragment Fragment = new XmlDocument().CreateDocumentFragment();
			Copy(Html.DocumentNode, Fragment);
			return Fragment;
		}

		private static void Copy(HtmlNode source, XmlNode target)
		{
			XmlDocument Document = target.OwnerDocument;
			foreach (HtmlNode Child in source.ChildNodes)
			{
				switch (Child.NodeType)
				{
					case HtmlNodeType.Element:
					{
						XmlElement Element = Document.CreateElement(Child.OriginalName);
						foreach (HtmlAttribute Attribute in Child.Attributes)
						{
							Element.SetAttribute(Attribute.OriginalName, HtmlEntity.DeEntitize(Attribute.Value));
						}
						target.AppendChild(Element);
						Copy(Child, Element);
						break;
					}
					case HtmlNodeType.Text:
					{
						target.AppendChild(Document.CreateTextNode(HtmlEntity.DeEntitize(((HtmlTextNode)Child).Text)));
						break;
					}
					case HtmlNodeType.Comment:
					{
						// A DOCTYPE also parses as a comment node; only real comments are kept.
						string Comment = ((HtmlCommentNode)Child).Comment;
						if (Comment.StartsWith("<!--") && Comment.EndsWith("-->"))
						{
							target.AppendChild(Document.CreateComment(Comment.Substring(4, Comment.Length - 7)));
						}
						break;
					}
				}
			}
		}
	}
}
