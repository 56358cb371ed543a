using System;

using Pegasus.Runtime.InteropServices;

namespace Pegasus.Windows.API.Interfaces
{
	/// <summary>
	/// Interface Identifiers
	/// </summary>
	public static class IID
	{
		// Used to enumerate all IDs in a folder (IEnumIDList).
		public static readonly Guid IEnumIDList = MarshalEx.GetGuid(typeof(IEnumIDList));

		// Used to mess with ImageList
		public static readonly Guid IImageList = MarshalEx.GetGuid(typeof(IImageList));

		// Used to browse folders (IShellFolder).
		public static readonly Guid IShellFolder = MarshalEx.GetGuid(typeof(IShellFolder));
	}
}
