using System;
using System.IO;
using System.Xml;

namespace Pegasus.Web.Html
{
	/// <summary>
	/// Writes markup, such as the nodes of an HtmlReader, as well-formed XHTML to a TextWriter.
	/// </summary>
	public class HtmlWriter : XmlTextWriter
	{
		/// <summary>
		/// Initializes a new instance of the HtmlWriter class that writes to the given TextWriter.
		/// </summary>
		public HtmlWriter(TextWriter writer) : base(writer)
		{
		}
	}
}
