#region References
using System;
using System.Runtime.InteropServices;

using Pegasus.Windows.API.Enumerations;
#endregion

namespace Pegasus.Windows.API.Structures
{
	/// <summary> The information about a file system object that SHGetFileInfo fills. </summary>
	[StructLayout ( LayoutKind.Sequential, CharSet = CharSet.Unicode ) ]
	public struct SHFILEINFO
	{
	    /// <summary> The handle of the icon. </summary>
		public IntPtr hIcon;
	    /// <summary> The index of the icon in the system image list. </summary>
		public int IconIndex;
	    /// <summary> The attributes of the item. </summary>
		public SFGAO Attributes;
	    /// <summary> The display name of the item. </summary>
		[MarshalAs ( UnmanagedType.ByValTStr, SizeConst = 260 ) ]
		public string DisplayName;
	    /// <summary> The type of the item. </summary>
		[MarshalAs ( UnmanagedType.ByValTStr, SizeConst = 80 ) ]
		public string TypeName;
	}
}
