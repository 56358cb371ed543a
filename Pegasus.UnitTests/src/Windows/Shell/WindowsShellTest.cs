/*
 * Checks the shell's desktop item against the small system image list. The desktop must have a
 * name, must not be hidden and must have a 32x32 icon, and its image index must fall inside the
 * list, whose images are 16x16.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Windows.Shell;

namespace Pegasus.UnitTests.Windows.Shell
{
    /// <summary> Unit test for the WindowsShell class. </summary>
    [TestClass]
    public class WindowsShellTest
    {
        [TestMethod]
        public void DesktopAndSystemImageListTest()
        {
            DesktopItem desktop = WindowsShell.Desktop;
            ImageList images = WindowsShell.GetSystemImageList(ImageSize.SMALL);

            Assert.IsFalse(string.IsNullOrEmpty(desktop.Name));
            Assert.IsFalse(desktop.IsHidden);
            Assert.AreEqual(new Size(32, 32), desktop.Icon.Size);
            Assert.AreEqual(new Size(16, 16), images.ImageSize);
            // A valid index runs from 0 to Count - 1 of this list.
            Assert.IsTrue(desktop.ImageIndex >= 0 && desktop.ImageIndex < images.Images.Count);
        }
    }
}
