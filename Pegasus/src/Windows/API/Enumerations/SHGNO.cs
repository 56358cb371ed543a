#region References
using System;
#endregion

namespace Pegasus.Windows.API.Enumerations
{
	/// <summary>
	///   This enumeration defines flags that specify the types of display names that an item in the <see cref="P:Pegasus.Windows.API.Interfaces.IShellFolder" />
	///   can return.
	/// </summary>
	[Flags]public enum SHGNO
	{
	    /// <summary> Return the display name of the item, as it should be seen in most UI situations. </summary>
		NORMAL		  = 0x0000,
	    /// <summary> 
		///   Return the normal display name of a child item. This flag is valid only with <see cref="P:SHGDN.NORMAL" /> and it is
		///   ignored with any other <see cref="T:SHGDN" /> value.
		/// </summary>
		INFOLDER	  = 0x0001,
	    /// <summary> 
		///   Used for in-place editing.  If both <see cref="P:SHGDN.FORPARSING" /> and <see cref="P:SHGDN.FOREDITING" />
		///   are specified, the function returns the appropriate editing name if there is one,
		///   but returns the parsing name if there is no special editing name for the object.
		///   The context of both values is wide-ranging.  The name returned should be valid only within
		///   the immediate context.  Therefore, if it is used for in-place editing, it should not be used
		///   outside the current context or after the path has changed.
		/// </summary>
		FOREDITING	  = 0x1000,
	    /// <summary> 
		///   Returns a path suitable for parsing in an address bar.
		///   The context of both values is wide-ranging.  The name returned should be valid only within
		///   the immediate context. Therefore, it should not be used outside the current context or
		///   after the path has changed.
		/// </summary>
		FORADDRESSBAR = 0x4000,
	    /// <summary> 
		///   Returns the path for the item suitable for programmatic evaluation. This value returns
		///   the true file system path for items on the file system, or the appropriate parsing name
		///   for non-file system items.
		///   The name returned is valid unless the file has been renamed, moved, or deleted since
		///   the name was initially obtained.
		/// </summary>
		FORPARSING	  = 0x8000,
	}
}
