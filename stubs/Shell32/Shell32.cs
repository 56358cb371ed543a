// Stand-in for shell32.dll on Linux: the desktop folder is the root of the file system, an item
// identifier list (pidl) is the item's path as a UTF-16 string in CoTaskMem memory, and the icons
// are plain placeholder folder and file pictures (libgdiplus bitmaps, which DestroyIcon frees).
#region References
using System;
using System.IO;
using System.Runtime.InteropServices;

using Pegasus.Windows.API.Enumerations;
using Pegasus.Windows.API.Interfaces;
using Pegasus.Windows.API.Structures;
#endregion

namespace Pegasus.Windows.API
{
	/// <summary>
	///   The shell32.dll functions, over System.IO (Linux stand-in).
	/// </summary>
	public static class Shell32
	{
		internal const int S_OK = 0;
		internal const int S_FALSE = 1;
		internal const int E_NOTIMPL = unchecked ( ( int ) 0x80004001 );
		internal const int E_FAIL = unchecked ( ( int ) 0x80004005 );

	    /// <summary> Retrieves the IShellFolder of the desktop, the root of the file system. </summary>
		public static int SHGetDesktopFolder ( out IShellFolder ppshf )
		{
			ppshf = new ShellFolder ( RootPath );
			return S_OK;
		}

	    /// <summary> Retrieves the item identifier list of a special folder. </summary>
		public static int SHGetSpecialFolderLocation ( IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl )
		{
			// The CSIDL values are those of Environment.SpecialFolder.
			string path = ( nFolder == CSIDL.DESKTOP ) ? RootPath : Environment.GetFolderPath ( ( Environment.SpecialFolder ) nFolder );
			ppidl = ( path.Length > 0 ) ? Marshal.StringToCoTaskMemUni ( path ) : IntPtr.Zero;
			return ( path.Length > 0 ) ? S_OK : E_FAIL;
		}

	    /// <summary> Retrieves an image list of the placeholder folder (index 0) and file (index 1) icons. </summary>
		public static int SHGetImageList ( SHIL iImageList, Guid riid, ref IntPtr ppv )
		{
			if ( riid != IID.IImageList )
			{
				return E_NOTIMPL;
			}
			ppv = Marshal.GetIUnknownForObject ( new ShellImageList ( iImageList ) );
			return S_OK;
		}

	    /// <summary> Retrieves the name, attributes and icon of a file or folder. </summary>
		public static IntPtr SHGetFileInfo ( IntPtr pszPath, FILE_ATTRIBUTE dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags )
		{
			// With or without SHGFI.PIDL the pointer holds the path.
			string path = Marshal.PtrToStringUni ( pszPath );
			if ( !File.Exists ( path ) && !Directory.Exists ( path ) )
			{
				return IntPtr.Zero;
			}
			if ( ( uFlags & SHGFI.DISPLAYNAME ) != 0 )
			{
				string name = Path.GetFileName ( path.TrimEnd ( '/' ) );
				psfi.DisplayName = ( name.Length > 0 ) ? name : path;
			}
			if ( ( uFlags & SHGFI.ATTRIBUTES ) != 0 )
			{
				psfi.Attributes = GetAttributes ( path );
			}
			if ( ( uFlags & SHGFI.ICON ) != 0 )
			{
				psfi.IconIndex = Directory.Exists ( path ) ? 0 : 1;
				psfi.hIcon = ShellImageList.GetIcon ( psfi.IconIndex, 32 );
			}
			return new IntPtr ( 1 );
		}

	    /// <summary> Destroys an icon handed out here: a libgdiplus bitmap made by Bitmap.GetHicon. </summary>
		public static bool DestroyIcon ( IntPtr hIcon )
		{
			return GdipDisposeImage ( hIcon ) == 0;
		}

		[DllImport ( "gdiplus" ) ]
		private static extern int GdipDisposeImage ( IntPtr image );

		/// <summary> The path of the desktop folder. </summary>
		internal static readonly string RootPath = Path.GetPathRoot ( Environment.CurrentDirectory );

		/// <summary> Returns the shell attributes of a file or folder. </summary>
		internal static SFGAO GetAttributes ( string path )
		{
			FileAttributes attributes = File.GetAttributes ( path );
			SFGAO result = SFGAO.FILESYSTEM;
			if ( ( attributes & FileAttributes.Directory ) != 0 )
			{
				result |= SFGAO.FOLDER;
			}
			if ( ( attributes & FileAttributes.Hidden ) != 0 || Path.GetFileName ( path ).StartsWith ( "." ) )
			{
				result |= SFGAO.HIDDEN;
			}
			if ( ( attributes & FileAttributes.ReadOnly ) != 0 )
			{
				result |= SFGAO.READONLY;
			}
			return result;
		}
	}
}
