#region References
using System;
#endregion

namespace Pegasus.Windows.API.Enumerations
{
	/// <summary> The items that IShellFolder.EnumObjects returns. </summary>
	[Flags]public enum SHCONTF
	{
	    /// <summary> Include the folders. </summary>
		FOLDERS			= 0x0020,
	    /// <summary> Include the items that are not folders. </summary>
		NONFOLDERS		= 0x0040,
	    /// <summary> Include the hidden items. </summary>
		INCLUDEHIDDEN	= 0x0080,
	}
}
