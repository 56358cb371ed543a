#region References
using System;
#endregion

namespace Pegasus.Windows.API.Enumerations
{
	/// <summary> The attributes of an item in the shell namespace. </summary>
	[Flags]public enum SFGAO : uint
	{
	    /// <summary> The item is read-only. </summary>
		READONLY		= 0x00040000,
	    /// <summary> The item is hidden. </summary>
		HIDDEN			= 0x00080000,
	    /// <summary> The item is a folder. </summary>
		FOLDER			= 0x20000000,
	    /// <summary> The item is part of the file system. </summary>
		FILESYSTEM		= 0x40000000,
	}
}
