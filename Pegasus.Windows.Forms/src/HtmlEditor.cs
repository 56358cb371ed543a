/*
 * Turns a WebBrowser in design mode into a rich-text editor with a formatting toolbar. Each button
 * calls a public property or method, which runs an MSHTML command through ExecCommand on the
 * browser's document. The formatting properties read their state back with queryCommandState.
 * SetControlState copies the selection, clipboard and formatting state onto the buttons, and it
 * runs after most commands and on a 500 ms timer. Content moves in and out as raw HTML, as
 * well-formed markup rewritten by HtmlReader and HtmlWriter, or as only the inner markup of the
 * body element.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Pegasus.Web.Html;
using mshtml;

namespace Pegasus.Windows.Forms
{
	public class HtmlEditor : UserControl
	{
		/// <summary>
		/// {0} receives the body markup through String.Format, in the constructor and in the
		/// DocumentXHtmlBody setter.
		/// </summary>
		private const string DEFAULT_DOCUMENT = "<HTML><BODY>{0}</BODY></HTML>";

		/// <summary>
		/// TimerToolbar is created inside this container, so disposing the container also disposes
		/// the timer.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private GroupBox GroupBoxBorder;
		/// <summary>
		/// The editing surface: every command, state query and content property goes through its
		/// Document.
		/// </summary>
		private WebBrowser WebEditor;
		private ToolStripContainer ToolStrip;
		private ToolStrip ToolbarEditor;
		private ToolStripButton ToolButtonCut;
		private ToolStripButton ToolButtonCopy;
		private ToolStripButton ToolButtonPaste;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton ToolButtonBold;
		private ToolStripButton ToolButtonItalic;
		private ToolStripButton ToolButtonUnderline;
		private ToolStripButton ToolButtonStrikeThrough;
		/// <summary>
		/// Enabled with a 500 ms interval in InitializeComponent, so polling starts as soon as the
		/// control is built.
		/// </summary>
		private Timer TimerToolbar;
		private ToolStripButton ToolButtonRemoveFormat;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton ToolButtonJustifyLeft;
		private ToolStripButton ToolButtonJustifyCenter;
		private ToolStripButton ToolButtonJustifyRight;
		private ToolStripButton ToolButtonJustifyFull;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripButton ToolButtonListUnordered;
		private ToolStripButton ToolButtonListOrdered;
		private ToolStripButton ToolButtonIndent;
		private ToolStripButton ToolButtonOutdent;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripButton ToolButtonUndo;
		private ToolStripButton ToolButtonRedo;

		/// <summary>
		/// Disposing components disposes the timer as well, which stops further ticks from reaching
		/// a disposed browser.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose ( disposing );
		}

		/// <summary>
		/// Builds the control tree. The ToolStripContainer fills the control, its top panel holds
		/// the toolbar, and its content panel holds a group box that frames the anchored browser.
		/// Navigation, drops and the browser's own context menu are turned off and script errors
		/// are suppressed. Each button's Click and the browser's PreviewKeyDown are wired to the
		/// handlers below.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HtmlEditor));
			this.GroupBoxBorder = new System.Windows.Forms.GroupBox();
			this.WebEditor = new System.Windows.Forms.WebBrowser();
			this.ToolStrip = new System.Windows.Forms.ToolStripContainer();
			this.ToolbarEditor = new System.Windows.Forms.ToolStrip();
			this.ToolButtonCut = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonCopy = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonPaste = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.ToolButtonBold = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonItalic = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonUnderline = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonStrikeThrough = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonRemoveFormat = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.ToolButtonJustifyLeft = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonJustifyCenter = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonJustifyRight = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonJustifyFull = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.ToolButtonListUnordered = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonListOrdered = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonIndent = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonOutdent = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.ToolButtonUndo = new System.Windows.Forms.ToolStripButton();
			this.ToolButtonRedo = new System.Windows.Forms.ToolStripButton();
			this.TimerToolbar = new System.Windows.Forms.Timer(this.components);
			this.GroupBoxBorder.SuspendLayout();
			this.ToolStrip.ContentPanel.SuspendLayout();
			this.ToolStrip.TopToolStripPanel.SuspendLayout();
			this.ToolStrip.SuspendLayout();
			this.ToolbarEditor.SuspendLayout();
			this.SuspendLayout();
			// 
			// GroupBoxBorder
			// 
			this.GroupBoxBorder.Controls.Add(this.WebEditor);
			this.GroupBoxBorder.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GroupBoxBorder.Location = new System.Drawing.Point(0, 0);
			this.GroupBoxBorder.Name = "GroupBoxBorder";
			this.GroupBoxBorder.Size = new System.Drawing.Size(470, 300);
			this.GroupBoxBorder.TabIndex = 1;
			// 
			// WebEditor
			// 
			this.WebEditor.AllowNavigation = false;
			this.WebEditor.AllowWebBrowserDrop = false;
			this.WebEditor.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
									| System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this.WebEditor.IsWebBrowserContextMenuEnabled = false;
			this.WebEditor.Location = new System.Drawing.Point(2, 3);
			this.WebEditor.MinimumSize = new System.Drawing.Size(20, 20);
			this.WebEditor.Name = "WebEditor";
			this.WebEditor.ScriptErrorsSuppressed = true;
			this.WebEditor.Size = new System.Drawing.Size(465, 291);
			this.WebEditor.TabIndex = 2;
			this.WebEditor.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.WebEditor_PreviewKeyDown);
			// 
			// ToolStrip
			// 
			// 
			// ToolStrip.BottomToolStripPanel
			// 
			this.ToolStrip.BottomToolStripPanelVisible = false;
			// 
			// ToolStrip.ContentPanel
			// 
			this.ToolStrip.ContentPanel.AutoScroll = true;
			this.ToolStrip.ContentPanel.Controls.Add(this.GroupBoxBorder);
			this.ToolStrip.ContentPanel.Size = new System.Drawing.Size(470, 300);
			this.ToolStrip.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// ToolStrip.LeftToolStripPanel
			// 
			this.ToolStrip.LeftToolStripPanelVisible = false;
			this.ToolStrip.Location = new System.Drawing.Point(0, 0);
			this.ToolStrip.Name = "ToolStrip";
			// 
			// ToolStrip.RightToolStripPanel
			// 
			this.ToolStrip.RightToolStripPanelVisible = false;
			this.ToolStrip.Size = new System.Drawing.Size(470, 325);
			this.ToolStrip.TabIndex = 2;
			this.ToolStrip.Text = "toolStripContainer1";
			// 
			// ToolStrip.TopToolStripPanel
			// 
			this.ToolStrip.TopToolStripPanel.Controls.Add(this.ToolbarEditor);
			// 
			// ToolbarEditor
			// 
			this.ToolbarEditor.Dock = System.Windows.Forms.DockStyle.None;
			this.ToolbarEditor.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.ToolbarEditor.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolButtonCut,
            this.ToolButtonCopy,
            this.ToolButtonPaste,
            this.toolStripSeparator1,
            this.ToolButtonBold,
            this.ToolButtonItalic,
            this.ToolButtonUnderline,
            this.ToolButtonStrikeThrough,
            this.ToolButtonRemoveFormat,
            this.toolStripSeparator2,
            this.ToolButtonJustifyLeft,
            this.ToolButtonJustifyCenter,
            this.ToolButtonJustifyRight,
            this.ToolButtonJustifyFull,
            this.toolStripSeparator3,
            this.ToolButtonListUnordered,
            this.ToolButtonListOrdered,
            this.ToolButtonIndent,
            this.ToolButtonOutdent,
            this.toolStripSeparator4,
            this.ToolButtonUndo,
            this.ToolButtonRedo});
			this.ToolbarEditor.Location = new System.Drawing.Point(0, 0);
			this.ToolbarEditor.Name = "ToolbarEditor";
			this.ToolbarEditor.Size = new System.Drawing.Size(470, 25);
			this.ToolbarEditor.Stretch = true;
			this.ToolbarEditor.TabIndex = 0;
			// 
			// ToolButtonCut
			// 
			this.ToolButtonCut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonCut.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonCut.Image")));
			this.ToolButtonCut.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonCut.Name = "ToolButtonCut";
			this.ToolButtonCut.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonCut.Text = "Cut";
			this.ToolButtonCut.Click += new System.EventHandler(this.ToolButtonCut_Click);
			// 
			// ToolButtonCopy
			// 
			this.ToolButtonCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonCopy.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonCopy.Image")));
			this.ToolButtonCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonCopy.Name = "ToolButtonCopy";
			this.ToolButtonCopy.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonCopy.Text = "Copy";
			this.ToolButtonCopy.Click += new System.EventHandler(this.ToolButtonCopy_Click);
			// 
			// ToolButtonPaste
			// 
			this.ToolButtonPaste.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonPaste.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonPaste.Image")));
			this.ToolButtonPaste.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonPaste.Name = "ToolButtonPaste";
			this.ToolButtonPaste.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonPaste.Text = "Paste";
			this.ToolButtonPaste.Click += new System.EventHandler(this.ToolButtonPaste_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// ToolButtonBold
			// 
			this.ToolButtonBold.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonBold.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonBold.Image")));
			this.ToolButtonBold.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonBold.Name = "ToolButtonBold";
			this.ToolButtonBold.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonBold.Text = "Bold";
			this.ToolButtonBold.Click += new System.EventHandler(this.ToolButtonBold_Click);
			// 
			// ToolButtonItalic
			// 
			this.ToolButtonItalic.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonItalic.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonItalic.Image")));
			this.ToolButtonItalic.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonItalic.Name = "ToolButtonItalic";
			this.ToolButtonItalic.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonItalic.Text = "Italic";
			this.ToolButtonItalic.Click += new System.EventHandler(this.ToolButtonItalic_Click);
			// 
			// ToolButtonUnderline
			// 
			this.ToolButtonUnderline.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonUnderline.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonUnderline.Image")));
			this.ToolButtonUnderline.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonUnderline.Name = "ToolButtonUnderline";
			this.ToolButtonUnderline.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonUnderline.Text = "Underline";
			this.ToolButtonUnderline.Click += new System.EventHandler(this.ToolButtonUnderline_Click);
			// 
			// ToolButtonStrikeThrough
			// 
			this.ToolButtonStrikeThrough.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonStrikeThrough.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonStrikeThrough.Image")));
			this.ToolButtonStrikeThrough.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonStrikeThrough.Name = "ToolButtonStrikeThrough";
			this.ToolButtonStrikeThrough.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonStrikeThrough.Text = "Strike Through";
			this.ToolButtonStrikeThrough.Click += new System.EventHandler(this.ToolButtonStrikeThrough_Click);
			// 
			// ToolButtonRemoveFormat
			// 
			this.ToolButtonRemoveFormat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonRemoveFormat.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonRemoveFormat.Image")));
			this.ToolButtonRemoveFormat.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonRemoveFormat.Name = "ToolButtonRemoveFormat";
			this.ToolButtonRemoveFormat.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonRemoveFormat.Text = "Remove Text Formatting";
			this.ToolButtonRemoveFormat.Click += new System.EventHandler(this.ToolButtonRemoveFormat_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// ToolButtonJustifyLeft
			// 
			this.ToolButtonJustifyLeft.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonJustifyLeft.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonJustifyLeft.Image")));
			this.ToolButtonJustifyLeft.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonJustifyLeft.Name = "ToolButtonJustifyLeft";
			this.ToolButtonJustifyLeft.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonJustifyLeft.Text = "Left Justify Text";
			this.ToolButtonJustifyLeft.Click += new System.EventHandler(this.ToolButtonJustifyLeft_Click);
			// 
			// ToolButtonJustifyCenter
			// 
			this.ToolButtonJustifyCenter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonJustifyCenter.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonJustifyCenter.Image")));
			this.ToolButtonJustifyCenter.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonJustifyCenter.Name = "ToolButtonJustifyCenter";
			this.ToolButtonJustifyCenter.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonJustifyCenter.Text = "Center Justify Text";
			this.ToolButtonJustifyCenter.Click += new System.EventHandler(this.ToolButtonJustifyCenter_Click);
			// 
			// ToolButtonJustifyRight
			// 
			this.ToolButtonJustifyRight.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonJustifyRight.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonJustifyRight.Image")));
			this.ToolButtonJustifyRight.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonJustifyRight.Name = "ToolButtonJustifyRight";
			this.ToolButtonJustifyRight.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonJustifyRight.Text = "Right Justify Text";
			this.ToolButtonJustifyRight.Click += new System.EventHandler(this.ToolButtonJustifyRight_Click);
			// 
			// ToolButtonJustifyFull
			// 
			this.ToolButtonJustifyFull.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonJustifyFull.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonJustifyFull.Image")));
			this.ToolButtonJustifyFull.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonJustifyFull.Name = "ToolButtonJustifyFull";
			this.ToolButtonJustifyFull.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonJustifyFull.Text = "Full Justify Text";
			this.ToolButtonJustifyFull.Click += new System.EventHandler(this.ToolButtonJustifyFull_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
			// 
			// ToolButtonListUnordered
			// 
			this.ToolButtonListUnordered.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonListUnordered.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonListUnordered.Image")));
			this.ToolButtonListUnordered.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonListUnordered.Name = "ToolButtonListUnordered";
			this.ToolButtonListUnordered.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonListUnordered.Text = "Unordered List";
			this.ToolButtonListUnordered.Click += new System.EventHandler(this.ToolButtonListUnordered_Click);
			// 
			// ToolButtonListOrdered
			// 
			this.ToolButtonListOrdered.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonListOrdered.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonListOrdered.Image")));
			this.ToolButtonListOrdered.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonListOrdered.Name = "ToolButtonListOrdered";
			this.ToolButtonListOrdered.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonListOrdered.Text = "Ordered List";
			this.ToolButtonListOrdered.Click += new System.EventHandler(this.ToolButtonListOrdered_Click);
			// 
			// ToolButtonIndent
			// 
			this.ToolButtonIndent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonIndent.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonIndent.Image")));
			this.ToolButtonIndent.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonIndent.Name = "ToolButtonIndent";
			this.ToolButtonIndent.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonIndent.Text = "Indent";
			this.ToolButtonIndent.Click += new System.EventHandler(this.ToolButtonIndent_Click);
			// 
			// ToolButtonOutdent
			// 
			this.ToolButtonOutdent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonOutdent.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonOutdent.Image")));
			this.ToolButtonOutdent.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonOutdent.Name = "ToolButtonOutdent";
			this.ToolButtonOutdent.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonOutdent.Text = "Outdent";
			this.ToolButtonOutdent.Click += new System.EventHandler(this.ToolButtonOutdent_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
			// 
			// ToolButtonUndo
			// 
			this.ToolButtonUndo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonUndo.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonUndo.Image")));
			this.ToolButtonUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonUndo.Name = "ToolButtonUndo";
			this.ToolButtonUndo.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonUndo.Text = "Undo";
			this.ToolButtonUndo.Click += new System.EventHandler(this.ToolButtonUndo_Click);
			// 
			// ToolButtonRedo
			// 
			this.ToolButtonRedo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ToolButtonRedo.Image = ((System.Drawing.Image)(resources.GetObject("ToolButtonRedo.Image")));
			this.ToolButtonRedo.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ToolButtonRedo.Name = "ToolButtonRedo";
			this.ToolButtonRedo.Size = new System.Drawing.Size(23, 22);
			this.ToolButtonRedo.Text = "Redo";
			this.ToolButtonRedo.Click += new System.EventHandler(this.ToolButtonRedo_Click);
			// 
			// TimerToolbar
			// 
			this.TimerToolbar.Enabled = true;
			this.TimerToolbar.Interval = 500;
			this.TimerToolbar.Tick += new System.EventHandler(this.TimerToolbar_Tick);
			// 
			// HtmlEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.ToolStrip);
			this.Name = "HtmlEditor";
			this.Size = new System.Drawing.Size(470, 325);
			this.GroupBoxBorder.ResumeLayout(false);
			this.ToolStrip.ContentPanel.ResumeLayout(false);
			this.ToolStrip.TopToolStripPanel.ResumeLayout(false);
			this.ToolStrip.TopToolStripPanel.PerformLayout();
			this.ToolStrip.ResumeLayout(false);
			this.ToolStrip.PerformLayout();
			this.ToolbarEditor.ResumeLayout(false);
			this.ToolbarEditor.PerformLayout();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The order matters: WebEditor exists only after InitializeComponent, and design mode can
		/// only be set once a document has been assigned.
		/// </summary>
		public HtmlEditor()
		{
			InitializeComponent();
			// Formatting with an empty string gives a document whose body is empty, so the editor
			// starts blank.
			WebEditor.DocumentText = String.Format ( DEFAULT_DOCUMENT, "" );
			((IHTMLDocument2) WebEditor.Document.DomDocument).designMode = "On";
		}

		[System.ComponentModel.Browsable(false)]
		public string DocumentHtml
		{
			get
			{
				return WebEditor.DocumentText;
			}
			set
			{
				// Setting DocumentText replaces the whole document, including the designMode
				// setting made in the constructor, so it is made again for the new one.
				WebEditor.DocumentText = value;
				((IHTMLDocument2) WebEditor.Document.DomDocument).designMode = "On";
				// The toolbar is refreshed against the new document, so no button keeps a state
				// left over from the old content.
				SetControlState();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public string DocumentXHtml
		{
			// Rewrites the current HTML through HtmlReader and HtmlWriter into well-formed markup,
			// decoded as UTF-8 and trimmed.
			get
			{
				string Result;
				string Html = this.DocumentHtml;
				// Empty or null HTML returns an empty string without running the reader.
				if ( ! String.IsNullOrEmpty ( Html ) )
				{
					// The reader gets its markup from DocumentHtml, the same source the empty
					// check used.
					HtmlReader Reader = new HtmlReader ( this.DocumentHtml );
					using ( MemoryStream Buffer = new MemoryStream() )
					{
						// A StreamWriter built on a stream writes UTF-8 by default, which is the
						// encoding used for the decode below.
						HtmlWriter Writer = new HtmlWriter ( new StreamWriter ( Buffer ) );
						// Each WriteNode call takes nodes from the reader, and the loop ends once
						// the reader reports EOF.
						while ( ! Reader.EOF )
						{
							Writer.WriteNode ( Reader, true );
						}
						// Flush must come before the buffer is read, or text still held in the
						// StreamWriter would be missing from the result.
						Writer.Flush();
						// GetBuffer returns the whole backing array, which can be longer than the
						// data. Position marks where writing ended, so it bounds the decode. For
						// example, 37 bytes written into a 256-byte buffer decode only the first
						// 37.
						Result = Encoding.UTF8.GetString ( Buffer.GetBuffer(), 0, ( int ) Buffer.Position ).Trim();
					}
				}
				else
				{
					return String.Empty;
				}
				return Result;
			}
			set
			{
				// The value is stored as plain HTML. No conversion happens on the way in, and the
				// XHTML rewrite happens only when the getter is read.
				this.DocumentHtml = value;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public string DocumentXHtmlBody
		{
			get
			{
				// The body is taken from the well-formed rewrite rather than from the raw HTML,
				// because XmlDocument needs well-formed input.
				string Html = this.DocumentXHtml;
				if ( ! String.IsNullOrEmpty ( Html ) )
				{
					XmlDocument Document = new XmlDocument();
					// With no resolver, LoadXml does not try to fetch a DOCTYPE or other external
					// entities named in the markup.
					Document.XmlResolver = null;
					try
					{
						Document.LoadXml ( this.DocumentXHtml );
					}
					catch
					{
						// Any parse failure gives an empty string instead of an exception, so
						// callers cannot tell unparsable content from an empty body.
						return String.Empty;
					}
					// XPath names are case-sensitive. This matches only when the writer emits
					// upper-case HTML and BODY elements, as DEFAULT_DOCUMENT does. Any other
					// casing falls through to an empty string.
					XmlNode Node = Document.SelectSingleNode ( "/HTML/BODY" );
					if ( Node != null )
					{
						// InnerXml returns only the children of BODY as markup, without the BODY
						// tags. This is the shape the setter expects back.
						return Node.InnerXml;
					}
				}
				return String.Empty;
			}
			set
			{
				// The value goes into the body as raw markup without escaping. A null value
				// formats as an empty body.
				this.DocumentHtml = String.Format ( DEFAULT_DOCUMENT, value );
			}
		}

		/// <summary>
		/// Each formatting property follows this pattern. The getter asks the document for the
		/// command state at the caret or selection. The setter runs the command only when the
		/// requested value differs from that state, because the command flips the state. For
		/// example, with Bold false, setting true runs Bold once and the state becomes true.
		/// Setting true again runs nothing, so the text is not flipped back.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool Bold
		{
			get
			{
				return ((IHTMLDocument2) WebEditor.Document.DomDocument).queryCommandState ( "Bold" );
			}
			set
			{
				if ( value != Bold )
				{
					WebEditor.Document.ExecCommand ( "Bold", false, null );
				}
				SetControlState();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool Italic
		{
			get
			{
				return ((IHTMLDocument2) WebEditor.Document.DomDocument).queryCommandState ( "Italic" );
			}
			set
			{
				if ( value != Italic )
				{
					WebEditor.Document.ExecCommand ( "Italic", false, null );
				}
				SetControlState();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool Underline
		{
			get
			{
				return ((IHTMLDocument2) WebEditor.Document.DomDocument).queryCommandState ( "Underline" );
			}
			set
			{
				if ( value != Underline )
				{
					WebEditor.Document.ExecCommand ( "Underline", false, null );
				}
				SetControlState();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool StrikeThrough
		{
			get
			{
				return ((IHTMLDocument2) WebEditor.Document.DomDocument).queryCommandState ( "StrikeThrough" );
			}
			set
			{
				if ( value != StrikeThrough )
				{
					WebEditor.Document.ExecCommand ( "StrikeThrough", false, null );
				}
				SetControlState();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool JustifyLeft
		{
			get
			{
				return ((IHTMLDocument2) WebEditor.Document.DomDocument).queryCommandState ( "JustifyLeft" );
			}
			set
			{
				if ( value != JustifyLeft )
				{
					WebEditor.Document.ExecCommand ( "JustifyLeft", false, null );
				}
				SetControlState();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool JustifyCenter
		{
			get
			{
				return ((IHTMLDocument2) WebEditor.Document.DomDocument).queryCommandState ( "JustifyCenter" );
			}
			set
			{
				if ( value != JustifyCenter )
				{
					WebEditor.Document.ExecCommand ( "JustifyCenter", false, null );
				}
				SetControlState();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool JustifyRight
		{
			get
			{
				return ((IHTMLDocument2) WebEditor.Document.DomDocument).queryCommandState ( "JustifyRight" );
			}
			set
			{
				if ( value != JustifyRight )
				{
					WebEditor.Document.ExecCommand ( "JustifyRight", false, null );
				}
				SetControlState();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool JustifyFull
		{
			get
			{
				return ((IHTMLDocument2) WebEditor.Document.DomDocument).queryCommandState ( "JustifyFull" );
			}
			set
			{
				if ( value != JustifyFull )
				{
					WebEditor.Document.ExecCommand ( "JustifyFull", false, null );
				}
				SetControlState();
			}
		}

		/// <summary>
		/// The state and the command both use InsertUnorderedList, so the setter turns the list on
		/// or off for the current block.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool UnorderedList
		{
			get
			{
				return ((IHTMLDocument2) WebEditor.Document.DomDocument).queryCommandState ( "InsertUnorderedList" );
			}
			set
			{
				if ( value != UnorderedList )
				{
					WebEditor.Document.ExecCommand ( "InsertUnorderedList", false, null );
				}
				SetControlState();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool OrderedList
		{
			get
			{
				return ((IHTMLDocument2) WebEditor.Document.DomDocument).queryCommandState ( "InsertOrderedList" );
			}
			set
			{
				if ( value != OrderedList )
				{
					WebEditor.Document.ExecCommand ( "InsertOrderedList", false, null );
				}
				SetControlState();
			}
		}

		/// <summary>
		/// After a cut the selection is usually empty and the clipboard holds text, so
		/// SetControlState disables Cut and Copy and enables Paste.
		/// </summary>
		public void Cut()
		{
			WebEditor.Document.ExecCommand ( "Cut", false, null );
			SetControlState();
		}

		public void Copy()
		{
			WebEditor.Document.ExecCommand ( "Copy", false, null );
			SetControlState();
		}

		public void Paste()
		{
			// Paste runs only when the clipboard holds text, which matches the rule used to enable
			// the Paste button.
			if ( Clipboard.ContainsText() )
			{
				WebEditor.Document.ExecCommand ( "Paste", false, null );
			}
			SetControlState();
		}

		/// <summary>
		/// Unlike Cut, Copy and Paste, this and the four commands below do not call
		/// SetControlState, so the toolbar catches up on the next tick.
		/// </summary>
		public void RemoveFormatting()
		{
			WebEditor.Document.ExecCommand ( "RemoveFormat", false, null );
		}

		public void Indent()
		{
			WebEditor.Document.ExecCommand ( "Indent", false, null );
		}

		public void Outdent()
		{
			WebEditor.Document.ExecCommand ( "Outdent", false, null );
		}

		public void Undo()
		{
			WebEditor.Document.ExecCommand ( "Undo", false, null );
		}

		public void Redo()
		{
			WebEditor.Document.ExecCommand ( "Redo", false, null );
		}

		/// <summary>
		/// This polls every 500 ms so the buttons follow caret moves and typing, which raise no
		/// event here. Commands that skip SetControlState, such as Indent or Undo, show up on the
		/// next tick.
		/// </summary>
		private void TimerToolbar_Tick(object sender, EventArgs args)
		{
			// This is the only caller that runs without any user action, so every tick also reads
			// the clipboard and ten command states.
			SetControlState();
		}

		private void ToolButtonCut_Click(object sender, EventArgs args)
		{
			this.Cut ();
		}

		private void ToolButtonCopy_Click(object sender, EventArgs args)
		{
			this.Copy ();
		}

		private void ToolButtonPaste_Click(object sender, EventArgs args)
		{
			this.Paste ();
		}

		private void ToolButtonBold_Click(object sender, EventArgs args)
		{
			// The flip gives immediate feedback. The setter then applies it to the document, and
			// SetControlState replaces this guess with the real state.
			ToolButtonBold.Checked = ! ToolButtonBold.Checked;
			// The setter compares the flipped value with the document's real state, not with the
			// button. If the button was out of date, the command is skipped and SetControlState
			// corrects the button.
			Bold = ToolButtonBold.Checked;
		}

		private void ToolButtonItalic_Click(object sender, EventArgs args)
		{
			ToolButtonItalic.Checked = ! ToolButtonItalic.Checked;
			// Same flip-then-apply pattern as Bold, as are the other toggle handlers below.
			Italic = ToolButtonItalic.Checked;
		}

		private void ToolButtonUnderline_Click(object sender, EventArgs args)
		{
			ToolButtonUnderline.Checked = ! ToolButtonUnderline.Checked;
			Underline = ToolButtonUnderline.Checked;
		}

		private void ToolButtonStrikeThrough_Click(object sender, EventArgs args)
		{
			ToolButtonStrikeThrough.Checked = ! ToolButtonStrikeThrough.Checked;
			StrikeThrough = ToolButtonStrikeThrough.Checked;
		}

		private void ToolButtonRemoveFormat_Click(object sender, EventArgs args)
		{
			this.RemoveFormatting ();
		}

		private void ToolButtonJustifyLeft_Click(object sender, EventArgs args)
		{
			ToolButtonJustifyLeft.Checked = ! ToolButtonJustifyLeft.Checked;
			JustifyLeft = ToolButtonJustifyLeft.Checked;
		}

		private void ToolButtonJustifyCenter_Click(object sender, EventArgs args)
		{
			ToolButtonJustifyCenter.Checked = ! ToolButtonJustifyCenter.Checked;
			JustifyCenter = ToolButtonJustifyCenter.Checked;
		}

		private void ToolButtonJustifyRight_Click(object sender, EventArgs args)
		{
			ToolButtonJustifyRight.Checked = ! ToolButtonJustifyRight.Checked;
			JustifyRight = ToolButtonJustifyRight.Checked;
		}

		private void ToolButtonJustifyFull_Click(object sender, EventArgs args)
		{
			ToolButtonJustifyFull.Checked = ! ToolButtonJustifyFull.Checked;
			JustifyFull = ToolButtonJustifyFull.Checked;
		}

		private void ToolButtonListUnordered_Click(object sender, EventArgs args)
		{
			ToolButtonListUnordered.Checked = ! ToolButtonListUnordered.Checked;
			UnorderedList = ToolButtonListUnordered.Checked;
		}

		private void ToolButtonListOrdered_Click(object sender, EventArgs args)
		{
			ToolButtonListOrdered.Checked = ! ToolButtonListOrdered.Checked;
			OrderedList = ToolButtonListOrdered.Checked;
		}

		private void ToolButtonIndent_Click(object sender, EventArgs args)
		{
			// Runs the command directly. The Indent button has no checked state to keep.
			Indent();
		}

		private void ToolButtonOutdent_Click(object sender, EventArgs args)
		{
			Outdent();
		}

		private void ToolButtonUndo_Click(object sender, EventArgs args)
		{
			Undo();
		}

		private void ToolButtonRedo_Click(object sender, EventArgs args)
		{
			Redo();
		}

		private void WebEditor_PreviewKeyDown(object sender, PreviewKeyDownEventArgs args)
		{
			// Keys other than Return and Tab are left alone, so the browser and the form handle
			// them as usual.
			switch ( args.KeyCode )
			{
				case Keys.Return:
				{
					// Marking Return as an input key sends it to the browser, so it starts a new
					// line instead of triggering a form's default button.
					args.IsInputKey = true;
					break;
				}
				case Keys.Tab:
				{
					// Tab is also kept as an input key so focus does not leave the editor. Tab
					// indents, and Shift+Tab outdents.
					args.IsInputKey = true;
					if ( args.Shift )
					{
						// Shift+Tab calls Outdent.
						Outdent();
					}
					else
					{
						// Plain Tab calls Indent.
						Indent();
					}
					break;
				}
			}
		}

		private void SetControlState()
		{
			// MSHTML reports a selection type of "None" when there is only a caret, and "Text" or
			// "Control" when something is selected. Cut, Copy and RemoveFormat are enabled only in
			// the latter case.
			IHTMLSelectionObject Selection = ((IHTMLDocument2) WebEditor.Document.DomDocument).selection;
			if ( Selection.type != "None" )
			{
				ToolButtonCut.Enabled = true;
				ToolButtonCopy.Enabled = true;
				ToolButtonRemoveFormat.Enabled = true;
			}
			else
			{
				ToolButtonCut.Enabled = false;
				ToolButtonCopy.Enabled = false;
				ToolButtonRemoveFormat.Enabled = false;
			}

			// This uses the same ContainsText test as Paste, so the button is enabled exactly when
			// Paste would act.
			ToolButtonPaste.Enabled = Clipboard.ContainsText();

			// Checked states are read back from the document here, so they overwrite whatever a
			// click handler set a moment earlier.
			ToolButtonBold.Checked = Bold;
			ToolButtonItalic.Checked = Italic;
			ToolButtonUnderline.Checked = Underline;
			ToolButtonStrikeThrough.Checked = StrikeThrough;

			// Each getter makes its own queryCommandState call, so this method queries the
			// document ten times on every run.
			ToolButtonJustifyRight.Checked = JustifyRight;
			ToolButtonJustifyCenter.Checked = JustifyCenter;
			ToolButtonJustifyLeft.Checked = JustifyLeft;
			ToolButtonJustifyFull.Checked = JustifyFull;

			ToolButtonListUnordered.Checked = UnorderedList;
			ToolButtonListOrdered.Checked = OrderedList;
		}
	}
}
