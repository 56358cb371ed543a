// Stand-in for System.Windows.Forms.WebBrowser on Linux, where Mono's WebBrowser needs a browser engine
// that Debian does not ship. It renders nothing: it shows the document's markup in an editable text box
// and keeps DocumentText. Its Document runs Cut, Copy and Paste on the text box, and Undo and Redo on the
// text kept from before the last Cut or Paste (Mono's TextBox.Undo takes one character too many); the
// formatting commands toggle the state that queryCommandState reports (RemoveFormat clears them).
using System.Collections.Generic;
using mshtml;

namespace System.Windows.Forms
{
	internal class WebBrowser : Control
	{
		private TextBox m_textBox = new TextBox();
		private WebBrowserDocument m_document;

		public WebBrowser()
		{
			m_textBox.Multiline = true;
			m_textBox.ScrollBars = ScrollBars.Both;
			m_textBox.ReadOnly = true;
			m_textBox.Dock = DockStyle.Fill;
			m_textBox.PreviewKeyDown += delegate(object sender, PreviewKeyDownEventArgs args) { OnPreviewKeyDown(args); };
			Controls.Add(m_textBox);
			m_document = new WebBrowserDocument(m_textBox);
		}

		public bool AllowNavigation { get; set; }
		public bool AllowWebBrowserDrop { get; set; }
		public bool IsWebBrowserContextMenuEnabled { get; set; }
		public bool ScriptErrorsSuppressed { get; set; }

		public string DocumentText
		{
			get { return m_textBox.Text; }
			// A new document is not in design mode, as in the browser.
			set { m_textBox.Text = value; m_textBox.ReadOnly = true; }
		}

		public WebBrowserDocument Document
		{
			get { return m_document; }
		}
	}

	internal class WebBrowserDocument : IHTMLDocument2, IHTMLSelectionObject
	{
		private TextBox m_textBox;
		private HashSet<string> m_states = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private string m_undo;
		private string m_redo;

		public WebBrowserDocument(TextBox textBox)
		{
			m_textBox = textBox;
		}

		public object DomDocument
		{
			get { return this; }
		}

		public void ExecCommand(string command, bool showUI, object value)
		{
			switch (command)
			{
				case "Cut": m_undo = m_textBox.Text; m_redo = null; m_textBox.Cut(); break;
				case "Copy": m_textBox.Copy(); break;
				case "Paste": m_undo = m_textBox.Text; m_redo = null; m_textBox.Paste(); break;
				case "Undo": Restore(ref m_undo, ref m_redo); break;
				case "Redo": Restore(ref m_redo, ref m_undo); break;
				case "RemoveFormat": m_states.Clear(); break;
				default:
					if (!m_states.Remove(command))
					{
						m_states.Add(command);
					}
					break;
			}
		}

		// Puts back the kept text and keeps the one it replaces in other, so that Redo undoes Undo and back.
		private void Restore(ref string text, ref string other)
		{
			if (text != null)
			{
				other = m_textBox.Text;
				m_textBox.Text = text;
				text = null;
			}
		}

		public string designMode
		{
			get { return m_textBox.ReadOnly ? "Off" : "On"; }
			set { m_textBox.ReadOnly = !"On".Equals(value, StringComparison.OrdinalIgnoreCase); }
		}

		public bool queryCommandState(string cmdID)
		{
			return m_states.Contains(cmdID);
		}

		public IHTMLSelectionObject selection
		{
			get { return this; }
		}

		public string type
		{
			get { return m_textBox.SelectionLength > 0 ? "Text" : "None"; }
		}
	}
}
