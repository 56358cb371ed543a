/*
 * Checks that FormEx restores the bounds a form had when it closed once a new form opens on the
 * same store name, and that bounds lying off every screen are moved to the centre of the primary
 * screen. Both tests go through CloseAndReopen. It uses a fresh GUID-based store name, so runs
 * share no saved settings, and it deletes the user and application data files afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Collections.Generic;
using Pegasus.Windows.Forms;

namespace Pegasus.UnitTests.Windows.Forms
{
    /// <summary> Unit test for the FormEx class. </summary>
    [TestClass]
    public class FormExTest
    {
        [TestMethod]
        public void FormExReopensAtSavedBoundsTest()
        {
            Rectangle bounds = new Rectangle(40, 50, 320, 240);
            Assert.AreEqual(bounds, CloseAndReopen(bounds));
        }

        [TestMethod]
        public void FormExCentersBoundsOffEveryScreenTest()
        {
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            Rectangle bounds = CloseAndReopen(new Rectangle(screen.Right + 500, screen.Bottom + 500, 200, 100));
            // The expected location centres the 200x100 window on the primary screen; for a
            // 1920x1080 screen at 0,0 that is (960 - 100, 540 - 50) = (860, 490).
            Assert.AreEqual(new Point(screen.X + screen.Width / 2 - 100, screen.Y + screen.Height / 2 - 50), bounds.Location);
        }

        /// <summary> Closes a form at the bounds and returns the bounds of the form opened next on the same store. </summary>
        private static Rectangle CloseAndReopen(Rectangle bounds)
        {
            string store = "FormExTest" + Guid.NewGuid().ToString("N");
            FormEx form = new FormEx(store);
            try
            {
                form.Show();
                form.Bounds = bounds;
                form.Close();

                // The second form reuses the variable, so the finally block closes it and reads
                // its data file names.
                form = new FormEx(store);
                form.Show();
                return form.Bounds;
            }
            finally
            {
                form.Close();
                // Both stores are deleted so that no saved bounds carry into a later run.
                File.Delete(((DictionaryStoredData<string, object>)form.UserData).Filename);
                File.Delete(((DictionaryStoredData<string, object>)form.ApplicationData).Filename);
            }
        }
    }
}
