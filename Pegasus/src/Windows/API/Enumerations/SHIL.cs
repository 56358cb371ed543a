namespace Pegasus.Windows.API.Enumerations
{
	/// <summary> The ImageList size to load.</summary>
	public enum SHIL : uint
	{
	    /// <summary> 32px sized icon image list. </summary>
		LARGE		= 0x0,
	    /// <summary> 16px sized icon image list. </summary>
		SMALL		= 0x1,
	    /// <summary> 48px sized icon image list. </summary>
		EXTRALARGE	= 0x2,
	    /// <summary> 16px sized icon image list adjusted to the user's font smoothness; Vista or newer. </summary>
		SYSSMALL	= 0x3,
	    /// <summary> 256px sized icon image list; Vista or newer. </summary>
		JUMBO		= 0x4
	}
}
