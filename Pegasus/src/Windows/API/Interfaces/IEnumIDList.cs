#region References
using System;
using System.Runtime.InteropServices;
#endregion

namespace Pegasus.Windows.API.Interfaces
{
	/// <summary>
	///   Enumerates the item identifiers of the objects in a shell folder.
	/// </summary>
	[ComImport(),
		Guid("000214F2-0000-0000-C000-000000000046"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
	]
	public interface IEnumIDList
	{
	    /// <summary> Retrieves the next item identifiers; returns S_FALSE past the end. </summary>
		[PreserveSig]
		int Next ( UInt32 celt, out IntPtr rgelt, out UInt32 pceltFetched );

	    /// <summary> Skips the given number of items. </summary>
		[PreserveSig]
		int Skip ( UInt32 celt );

	    /// <summary> Goes back to the first item. </summary>
		[PreserveSig]
		int Reset ( );

	    /// <summary> Creates a copy of the enumerator at the same position. </summary>
		[PreserveSig]
		int Clone ( out IEnumIDList ppenum );
	}
}
