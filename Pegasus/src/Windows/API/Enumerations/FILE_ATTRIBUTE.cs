#region References
using System;
#endregion

namespace Pegasus.Windows.API.Enumerations
{
	/// <summary> The file attributes passed to SHGetFileInfo. </summary>
	[Flags]public enum FILE_ATTRIBUTE : uint
	{
	    /// <summary> No attributes. </summary>
		NONE		= 0x0000,
	}
}
