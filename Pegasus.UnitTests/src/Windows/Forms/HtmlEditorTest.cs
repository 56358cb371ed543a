/*
 * Exercises the HtmlEditor control hosted on a shown form: its XHTML output, whether a new
 * document stays editable, the Bold property, and undo and redo of a paste. Each test builds a
 * plain Form, lets ShowEditor add the editor and show the form, and disposes the form through
 * using.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Windows.Forms;

namespace Pegasus.UnitTests.Windows.Forms
{
    /// <summary> Unit test for the HtmlEditor control, on a form shown under Xvfb. </summary>
    [TestClass]
    public class HtmlEditorTest
    {
        /// <summary>
        /// The editor is added before Show, so every test works with an editor that is already on a
        /// visible form.
        /// </summary>
        private static HtmlEditor ShowEditor( Form form )
        {
            HtmlEditor editor = new HtmlEditor();
            form.Controls.Add( editor );
            form.Show();
            return editor;
        }

        [TestMethod]
        public void DocumentXHtmlIsWellFormedTest()
        {
            using ( Form form = new Form() )
            {
                HtmlEditor editor = ShowEditor( form );

                // The body is given with an unclosed p and a bare br. The test expects the full
                // document to parse as XML with an HTML root, and the body to come back as a
                // closed p and a self-closed br.
                editor.DocumentXHtmlBody = "<p>one<br>two";

                XmlDocument document = new XmlDocument();
                document.LoadXml( editor.DocumentXHtml );
                Assert.AreEqual( "HTML", document.DocumentElement.Name );
                Assert.AreEqual( "<p>one<br />two</p>", editor.DocumentXHtmlBody );
            }
        }

        [TestMethod]
        public void NewDocumentStaysEditableTest()
        {
            using ( Form form = new Form() )
            {
                HtmlEditor editor = ShowEditor( form );

                editor.DocumentXHtmlBody = "<p>one</p>";

                // On Linux the browser shows the document in a text box, editable in design mode.
                Assert.IsFalse( FindTextBox( editor ).ReadOnly );
            }
        }

        /// <summary>
        /// Searches the control tree depth first and returns the first TextBox met, checking a
        /// child before that child's descendants; it returns null when the tree holds none.
        /// </summary>
        private static TextBox FindTextBox( Control parent )
        {
            foreach ( Control child in parent.Controls )
            {
                TextBox textBox = ( child as TextBox ) ?? FindTextBox( child );
                if ( textBox != null )
                {
                    return textBox;
                }
            }
            return null;
        }

        [TestMethod]
        public void BoldTest()
        {
            using ( Form form = new Form() )
            {
                HtmlEditor editor = ShowEditor( form );

                Assert.IsFalse( editor.Bold );
                // Setting false while Bold is already false must leave it false, so the setter is
                // checked as an assignment and not as a toggle.
                editor.Bold = false;
                Assert.IsFalse( editor.Bold );
                editor.Bold = true;
                Assert.IsTrue( editor.Bold );
            }
        }

        [TestMethod]
        public void UndoRedoPasteTest()
        {
            using ( Form form = new Form() )
            {
                HtmlEditor editor = ShowEditor( form );
                editor.DocumentHtml = "<p>formatting world</p>";
                // The clipboard text is what Paste inserts. Undo must restore exactly the earlier
                // HTML, and Redo must bring the pasted words back.
                Clipboard.SetText( "pasted " );

                editor.Paste();
                editor.Undo();
                Assert.AreEqual( "<p>formatting world</p>", editor.DocumentHtml );
                editor.Redo();
                StringAssert.Contains( editor.DocumentHtml, "pasted " );
            }
        }
    }
}
