using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Windows.Forms;

namespace Pegasus.UnitTests.Windows.Forms
{
    /// <summary> Unit test for the BackgroundDialog class. </summary>
    [TestClass]
    public class BackgroundDialogTest
    {
        [TestMethod]
        public void ShowDialogThenCloseTest()
        {
            BackgroundDialog<Form> dialog = new BackgroundDialog<Form>();
            dialog.ShowDialog();
            try
            {
                dialog.Close();
            }
            catch
            {
                // Close the window once it exists, so that the dialog's thread ends.
                Thread.Sleep(1000);
                dialog.Close();
                throw;
            }

            for (int i = 0; i < 100 && dialog.DialogResult == DialogResult.None; i++)
            {
                Thread.Sleep(50);
            }
            Assert.AreEqual(DialogResult.Cancel, dialog.DialogResult);
        }
    }
}
