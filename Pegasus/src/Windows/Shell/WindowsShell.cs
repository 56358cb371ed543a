/*
 * Gives lazily created access to the shell's desktop item and root IShellFolder, and mirrors the
 * system icon image lists into Windows Forms ImageList objects cached per ImageSize. Each cached
 * entry pairs the native IImageList with its ImageList. UpdateImageList copies every system icon
 * in order, so an icon's position in the ImageList equals its system index. NewShellItem rebuilds
 * any cached list too short for a newly seen item's ImageIndex, and sizes not yet requested are
 * built on the first call to GetSystemImageList.
 */
using System;
using System.Runtime.InteropServices;

using System.Windows.Forms;

namespace Pegasus.Windows.Shell
{
    /// <summary>
    /// Contains methods for interacting with the shell on the user's local machine.
    /// </summary>
    public static class WindowsShell
    {
        /// <summary>
        /// Returns a <see cref="ShellItem"/> that represents the Windows Desktop folder
        /// which sits at the root of the file system.
        /// </summary>
        public static DesktopItem Desktop
        {
            get
            {
                // Created on first access, then returned from the static field on every later
                // call.
                if (s_desktop == null)
                    s_desktop = new DesktopItem();
                return s_desktop;
            }
        }

        /// <summary>
        /// Gets the <see cref="IShellFolder"/> at the root of the namespace.
        /// </summary>
        internal static API.Interfaces.IShellFolder RootShellFolder
        {
            get
            {
                // SHGetDesktopFolder fills the field through its out parameter on first use; later
                // calls reuse that COM object.
                if (s_rootShellFolder == null)
                    API.Shell32.SHGetDesktopFolder(out s_rootShellFolder);
                return s_rootShellFolder;
            }
        }

        #region System image list functions

        /// <summary>
        /// Returns an <see cref="ImageList"/> filled with the system's registered image
        /// files for the given <see cref="ImageSize"/>.
        /// </summary>
        /// <param name="size"></param>
        /// <returns>An <see cref="ImageList"/> object filled with the system's image
        /// files for the given <see cref="ImageSize"/>.</returns>
        public static ImageList GetSystemImageList(ImageSize size)
        {
            // Only the first request for a size builds a list. Later calls return the same
            // ImageList instance, which UpdateImageList refills in place.
            if (s_systemImageLists.ContainsKey(size))
                return s_systemImageLists[size].NetImageList;
            else
                return CreateSystemImageList(size);
        }

        #endregion

        #region Internal functions

        /// <summary>
        /// Adds a new shell item to our image lists.
        /// </summary>
        /// <param name="item"></param>
        internal static void NewShellItem(ShellItem item)
        {
            // When we hit a new SpecialFolder that isn't in our image lists (for example,
            // when a new drive is inserted into the system), we have to recreate the 
            // image lists.

            foreach (ImageSize size in Enum.GetValues(typeof(ImageSize)))
            {
                // Example: a cached list holding 40 images covers indices 0 to 39, so an item with
                // ImageIndex 40 triggers a rebuild. Sizes never requested are not touched here.
                if (s_systemImageLists.ContainsKey(size))
                {
                    ImageListInfo info = s_systemImageLists[size];
                    if (info.NetImageList.Images.Count <= item.ImageIndex)
                        UpdateImageList(info);
                }
            }
        }

        #endregion

        #region Private static functions

        private static ImageList CreateSystemImageList(ImageSize size)
        {
            API.Interfaces.IImageList systemImageList = null;
            ImageList netImageList = new ImageList();
            // The color depth is set before any image is added, so the copied icons keep 32-bit
            // color with alpha.
            netImageList.ColorDepth = ColorDepth.Depth32Bit;

            switch (size)
            {
            case ImageSize.SMALL:
                systemImageList = GetIImageList(API.Enumerations.SHIL.SMALL);
                netImageList.ImageSize = new System.Drawing.Size(16, 16);
                break;
            case ImageSize.MEDIUM:
                // MEDIUM and LARGE both copy from the system's large list; the ImageList resizes
                // each icon to its own ImageSize of 24 or 32 pixels.
                systemImageList = GetIImageList(API.Enumerations.SHIL.LARGE);
                netImageList.ImageSize = new System.Drawing.Size(24, 24);
                break;
            case ImageSize.LARGE:
                systemImageList = GetIImageList(API.Enumerations.SHIL.LARGE);
                netImageList.ImageSize = new System.Drawing.Size(32, 32);
                break;
            case ImageSize.EXTRA_LARGE:
                systemImageList = GetIImageList(API.Enumerations.SHIL.EXTRALARGE);
                netImageList.ImageSize = new System.Drawing.Size(48,48);
                break;
            case ImageSize.JUMBO:
                systemImageList = GetIImageList(API.Enumerations.SHIL.JUMBO);
                netImageList.ImageSize = new System.Drawing.Size(256, 256);
                break;
            default:
                // A value outside the five named sizes, such as a cast integer, is rejected before
                // anything is cached.
                throw new ArgumentException("Unknown image size", "size");
            }

            ImageListInfo info = new ImageListInfo(systemImageList, netImageList);

            // The entry is cached before it is filled; UpdateImageList then loads the icons into
            // the same ImageList that is returned.
            s_systemImageLists.Add(size, info);
            UpdateImageList(info);

            return info.NetImageList;
        }

        private static API.Interfaces.IImageList GetIImageList(
                API.Enumerations.SHIL imageListSize)
        {
            IntPtr iiImageList = IntPtr.Zero;

            API.Shell32.SHGetImageList(imageListSize,
                Runtime.InteropServices.MarshalEx.GetGuid(typeof(API.Interfaces.IImageList)),
                ref iiImageList);

            // Wraps the interface pointer that SHGetImageList wrote into iiImageList in a runtime
            // callable wrapper typed as IImageList.
            return (API.Interfaces.IImageList)
                Marshal.GetObjectForIUnknown(iiImageList);
        }

        private static void UpdateImageList(ImageListInfo imageListInfo)
        {
            API.Interfaces.IImageList systemImageList = imageListInfo.SystemImageList;
            ImageList netImageList = imageListInfo.NetImageList;

            int count = 0;
            // GetImageCount writes the number of icons currently in the system list into count.
            imageListInfo.SystemImageList.GetImageCount(ref count);

            // Clearing first keeps the indices aligned. Otherwise a rebuild would append after the
            // old icons and shift every position.
            netImageList.Images.Clear();

            for (int i = 0; i < count; i++)
            {
                IntPtr hIcon = systemImageList.GetIcon(i,
                    API.Enumerations.ILD.NORMAL);
                // The image list keeps a copy, so the handle handed out is destroyed here.
                netImageList.Images.Add(System.Drawing.Icon.FromHandle(hIcon));
                API.Shell32.DestroyIcon(hIcon);
            }
        }

        #endregion

        #region Private static members

        private static API.Interfaces.IShellFolder s_rootShellFolder = null;
        private static DesktopItem s_desktop = null;

        private static System.Collections.Generic.Dictionary<ImageSize, ImageListInfo> s_systemImageLists =
            new System.Collections.Generic.Dictionary<ImageSize, ImageListInfo>();

        /// <summary>
        /// Pairs the native system list with its managed copy, so a rebuild can reread the source
        /// into the same ImageList object.
        /// </summary>
        private class ImageListInfo
        {
            public API.Interfaces.IImageList SystemImageList;
            public ImageList NetImageList;

            public ImageListInfo(
                API.Interfaces.IImageList systemImageList,
                ImageList netImageList)
            {
                SystemImageList = systemImageList;
                NetImageList = netImageList;
            }
        }

        #endregion
    }
}
