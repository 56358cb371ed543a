// Stand-in for the shell's IShellFolder on Linux: a folder of the file system read through
// System.IO. A pidl is a path as a UTF-16 string in CoTaskMem memory; the pidls it hands out hold
// the item's name, and a pidl holding an absolute path is taken as it is.
#region References
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using Pegasus.Windows.API.Enumerations;
using Pegasus.Windows.API.Interfaces;
#endregion

namespace Pegasus.Windows.API
{
	/// <summary>
	///   A file system folder seen as an IShellFolder (Linux stand-in).
	/// </summary>
	[ComVisible ( true ) ]
	internal class ShellFolder : IShellFolder
	{
		private string m_path;

		internal ShellFolder ( string path )
		{
			m_path = path;
		}

		public int ParseDisplayName ( IntPtr hwnd, IntPtr pbc, string pszDisplayName, ref UInt32 pchEaten, out IntPtr ppidl, ref SFGAO pdwAttributes )
		{
			string path = Path.Combine ( m_path, pszDisplayName );
			ppidl = IntPtr.Zero;
			if ( !File.Exists ( path ) && !Directory.Exists ( path ) )
			{
				return Shell32.E_FAIL;
			}
			ppidl = Marshal.StringToCoTaskMemUni ( path );
			pchEaten = ( UInt32 ) pszDisplayName.Length;
			pdwAttributes &= Shell32.GetAttributes ( path );
			return Shell32.S_OK;
		}

		public IntPtr EnumObjects ( IntPtr hWnd, SHCONTF grfFlags )
		{
			List<string> names = new List<string> ( );
			DirectoryInfo folder = new DirectoryInfo ( m_path );
			foreach ( FileSystemInfo info in folder.GetFileSystemInfos ( ) )
			{
				SHCONTF kind = ( info is DirectoryInfo ) ? SHCONTF.FOLDERS : SHCONTF.NONFOLDERS;
				bool hidden = ( Shell32.GetAttributes ( info.FullName ) & SFGAO.HIDDEN ) != 0;
				if ( ( grfFlags & kind ) != 0 && ( !hidden || ( grfFlags & SHCONTF.INCLUDEHIDDEN ) != 0 ) )
				{
					names.Add ( info.Name );
				}
			}
			return Marshal.GetIUnknownForObject ( new EnumIDList ( names, 0 ) );
		}

		public IntPtr BindToObject ( IntPtr pidl, IntPtr bindContext, ref Guid riid )
		{
			string path = GetPath ( pidl );
			if ( riid != IID.IShellFolder || !Directory.Exists ( path ) )
			{
				throw new COMException ( path, Shell32.E_FAIL );
			}
			return Marshal.GetIUnknownForObject ( new ShellFolder ( path ) );
		}

		public int BindToStorage ( IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv )
		{
			ppv = IntPtr.Zero;
			return Shell32.E_NOTIMPL;
		}

		public int CompareIDs ( IntPtr lParam, IntPtr pidl1, IntPtr pidl2 )
		{
			// The result code carries the order in its low word.
			return ( ushort ) Math.Sign ( string.CompareOrdinal ( GetPath ( pidl1 ), GetPath ( pidl2 ) ) );
		}

		public int CreateViewObject ( IntPtr hwndOwner, ref Guid riid, out IntPtr ppv )
		{
			ppv = IntPtr.Zero;
			return Shell32.E_NOTIMPL;
		}

		public UInt32 GetAttributesOf ( UInt32 cidl, IntPtr[ ] apidl, ref SFGAO attributes )
		{
			for ( int i = 0; i < cidl; i++ )
			{
				attributes &= Shell32.GetAttributes ( GetPath ( apidl[ i ] ) );
			}
			return Shell32.S_OK;
		}

		public int GetUIObjectOf ( IntPtr hwndOwner, UInt32 cidl, IntPtr[ ] apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv )
		{
			ppv = IntPtr.Zero;
			return Shell32.E_NOTIMPL;
		}

		public UInt32 GetDisplayNameOf ( IntPtr pidl, SHGNO uFlags, IntPtr strRet )
		{
			// STRRET of type STRRET_WSTR (0): the string follows at the pointer-aligned offset.
			string path = GetPath ( pidl );
			string name = ( ( uFlags & SHGNO.FORPARSING ) != 0 ) ? path : Path.GetFileName ( path.TrimEnd ( '/' ) );
			Marshal.WriteInt32 ( strRet, 0 );
			Marshal.WriteIntPtr ( strRet, IntPtr.Size, Marshal.StringToCoTaskMemUni ( name.Length > 0 ? name : path ) );
			return Shell32.S_OK;
		}

		public int SetNameOf ( IntPtr hwnd, IntPtr pidl, string pszName, SHGNO uFlags, out IntPtr ppidlOut )
		{
			ppidlOut = IntPtr.Zero;
			return Shell32.E_NOTIMPL;
		}

		private string GetPath ( IntPtr pidl )
		{
			return Path.Combine ( m_path, Marshal.PtrToStringUni ( pidl ) );
		}

		/// <summary> Hands out the pidls of a list of names. </summary>
		[ComVisible ( true ) ]
		private class EnumIDList : IEnumIDList
		{
			private List<string> m_names;
			private int m_index;

			internal EnumIDList ( List<string> names, int index )
			{
				m_names = names;
				m_index = index;
			}

			public int Next ( UInt32 celt, out IntPtr rgelt, out UInt32 pceltFetched )
			{
				// One item per call, as the shell's callers ask for.
				rgelt = IntPtr.Zero;
				pceltFetched = 0;
				if ( m_index >= m_names.Count )
				{
					return Shell32.S_FALSE;
				}
				rgelt = Marshal.StringToCoTaskMemUni ( m_names[ m_index++ ] );
				pceltFetched = 1;
				return ( celt == 1 ) ? Shell32.S_OK : Shell32.S_FALSE;
			}

			public int Skip ( UInt32 celt )
			{
				m_index += ( int ) celt;
				return ( m_index <= m_names.Count ) ? Shell32.S_OK : Shell32.S_FALSE;
			}

			public int Reset ( )
			{
				m_index = 0;
				return Shell32.S_OK;
			}

			public int Clone ( out IEnumIDList ppenum )
			{
				ppenum = new EnumIDList ( m_names, m_index );
				return Shell32.S_OK;
			}
		}
	}
}
