#region References
using System;
using System.Runtime.InteropServices;

using Pegasus.Windows.API.Enumerations;
using Pegasus.Windows.API.Interfaces;
using Pegasus.Windows.API.Structures;
#endregion

namespace Pegasus.Windows.API
{
	/// <summary>
	///   Declarations of the shell32.dll functions, and of user32.dll's DestroyIcon for the icons they hand out
	///   (Windows; the Linux build uses the stand-in in stubs/Shell32).
	/// </summary>
	public static class Shell32
	{
	    /// <summary> Retrieves the IShellFolder of the desktop, the root of the shell namespace. </summary>
		[DllImport ( "shell32.dll" ) ]
		public static extern int SHGetDesktopFolder ( out IShellFolder ppshf );

	    /// <summary> Retrieves the item identifier list of a special folder. </summary>
		[DllImport ( "shell32.dll" ) ]
		public static extern int SHGetSpecialFolderLocation ( IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl );

	    /// <summary> Retrieves a system image list. </summary>
		[DllImport ( "shell32.dll", EntryPoint = "#727" ) ]
		public static extern int SHGetImageList ( SHIL iImageList, [ MarshalAs ( UnmanagedType.LPStruct ) ] Guid riid, ref IntPtr ppv );

	    /// <summary> Retrieves information about a file system object. </summary>
		[DllImport ( "shell32.dll", CharSet = CharSet.Unicode ) ]
		public static extern IntPtr SHGetFileInfo ( IntPtr pszPath, FILE_ATTRIBUTE dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags );

	    /// <summary> Destroys an icon that SHGetFileInfo or a system image list handed out. </summary>
		[DllImport ( "user32.dll" ) ]
		public static extern bool DestroyIcon ( IntPtr hIcon );
	}
}
