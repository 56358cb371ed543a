#region References
using System;
#endregion

namespace Pegasus.Windows.API.Enumerations
{
	/// <summary> How an image list draws or hands out an image. </summary>
	[Flags]public enum ILD
	{
	    /// <summary> The image with its background color. </summary>
		NORMAL		= 0x0000,
	}
}
