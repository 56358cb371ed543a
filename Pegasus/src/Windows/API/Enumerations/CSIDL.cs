namespace Pegasus.Windows.API.Enumerations
{
	/// <summary> Identifies the special folders of the shell namespace. </summary>
	public enum CSIDL
	{
	    /// <summary> The virtual folder at the root of the namespace. </summary>
		DESKTOP		= 0x0000,
	}
}
