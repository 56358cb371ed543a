/*
 * Builds a form whose texts in square brackets name resources and applies the test resources to
 * it. It checks that the texts of the form, nested controls, main-menu items and context-menu
 * items are replaced, while text without brackets stays as it is.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Globalization;

namespace Pegasus.UnitTests.Globalization
{
    /// <summary> Unit test for the ResourceForms class; the texts are in ResourceFormsTest.resx. </summary>
    [TestClass]
    public class ResourceFormsTest
    {
        [TestMethod]
        public void ApplyResoucesToFormsTest()
        {
            using (Form form = new Form())
            {
                form.Text = "[Title]";
                Panel panel = new Panel();
                Label label = new Label();
                label.Text = "[Greeting]";
                panel.Controls.Add(label);
                panel.Text = "Plain";
                form.Controls.Add(panel);
                form.Menu = new MainMenu();
                // Add returns the new item, so open is the entry under File, two menu levels deep.
                MenuItem open = form.Menu.MenuItems.Add("[File]").MenuItems.Add("[[Open]]");
                form.ContextMenu = new ContextMenu();
                form.ContextMenu.MenuItems.Add("[Copy]");

                // The embedded resource name is the default namespace, the folder path and the
                // file name joined with dots.
                ResourceForms.ApplyResoucesToForms(new ResourceManager("Pegasus.UnitTests.src.Globalization.ResourceFormsTest", GetType().Assembly), form);

                Assert.AreEqual("Explorer", form.Text);
                Assert.AreEqual("Plain", panel.Text);
                Assert.AreEqual("Hello", label.Text);
                Assert.AreEqual("&File", form.Menu.MenuItems[0].Text);
                Assert.AreEqual("&Open", open.Text);
                Assert.AreEqual("Copy", form.ContextMenu.MenuItems[0].Text);
            }
        }
    }
}
