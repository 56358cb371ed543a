// Stand-in for the mshtml COM interop assembly (the Windows browser's document interfaces) on Linux:
// only the members HtmlEditor uses. WebBrowserDocument in WebBrowser.cs implements them.
namespace mshtml
{
	internal interface IHTMLDocument2
	{
		/// <summary>"On" makes the document editable.</summary>
		string designMode { get; set; }

		/// <summary>Whether the named command, such as "Bold", is on at the selection.</summary>
		bool queryCommandState(string cmdID);

		IHTMLSelectionObject selection { get; }
	}

	internal interface IHTMLSelectionObject
	{
		/// <summary>"None" when nothing is selected, else "Text".</summary>
		string type { get; }
	}
}
