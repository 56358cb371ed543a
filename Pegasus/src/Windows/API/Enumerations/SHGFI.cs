#region References
using System;
#endregion

namespace Pegasus.Windows.API.Enumerations
{
	/// <summary> The information SHGetFileInfo retrieves. </summary>
	[Flags]public enum SHGFI : uint
	{
	    /// <summary> The path is a pointer to an ITEMIDLIST. </summary>
		PIDL		= 0x000008,
	    /// <summary> Retrieve the icon handle and its index in the system image list. </summary>
		ICON		= 0x000100,
	    /// <summary> Retrieve the display name. </summary>
		DISPLAYNAME	= 0x000200,
	    /// <summary> Retrieve the item attributes. </summary>
		ATTRIBUTES	= 0x000800,
	}
}
