/*
 * Checks that MsgBox.YesNoBox shows its box under MsgBox.NonErrorCaption and returns true when Yes
 * is clicked. The box is modal, so a WinForms timer on the same thread polls the open forms every
 * 200 ms, records a caption and clicks Yes. The caption setting is put back in finally.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Windows.Forms;

namespace Pegasus.UnitTests.Windows.Forms
{
    /// <summary> Unit test for the MsgBox class. </summary>
    [TestClass]
    public class MsgBoxTest
    {
        [TestMethod]
        public void YesNoBoxTest()
        {
            string caption = null;
            string oldCaption = MsgBox.NonErrorCaption;
            Timer timer = new Timer();
            timer.Interval = 200;
            // Clicks Yes on the box once it is open.
            timer.Tick += delegate
            {
                Button yes = null;
                foreach (Form form in Application.OpenForms)
                {
                    // caption ends as the text of the last open form looked at, which is the box
                    // when it is the only open form.
                    caption = form.Text;
                    foreach (Control control in form.Controls)
                    {
                        // Mnemonic ampersands are stripped, so a button labelled "&Yes" matches as
                        // well.
                        if (control is Button && control.Text.Replace("&", "") == "Yes")
                        {
                            yes = (Button)control;
                        }
                    }
                }
                if (yes != null)
                {
                    // The timer is stopped before the click, so no later tick looks for the box
                    // after it has closed.
                    timer.Stop();
                    yes.PerformClick();
                }
            };
            try
            {
                MsgBox.NonErrorCaption = "MsgBoxTest";
                timer.Start();
                Assert.IsTrue(MsgBox.YesNoBox("Go on with {0}?", "the test"));
                Assert.AreEqual("MsgBoxTest", caption);
            }
            finally
            {
                timer.Dispose();
                MsgBox.NonErrorCaption = oldCaption;
            }
        }
    }
}
