#region References
using System;
using System.Runtime.InteropServices;

using Pegasus.Windows.API.Enumerations;
#endregion

namespace Pegasus.Windows.API.Interfaces
{
	/// <summary>
	///   The IShellFolder interface is used to manage folders. It is exposed by all Shell
	///   namespace folder objects and is the primary interface for a namespace folder object,
	///   which represents the Shell namespace. The methods for this interface enable an
	///   application to enumerate the objects in a folder, to compare two objects and determine
	///   their relative order in the folder, to return information about the attributes of
	///   objects, to get user interface objects that represents specified objects, and to create
	///   or move to another folder that is subordinate to the current folder.
	/// </summary>
	[ComImport(), 
		Guid("000214E6-0000-0000-C000-000000000046"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
	]
	public interface IShellFolder
	{
	    /// <summary>
	    ///   The ISF.ParseDisplayName method translates the display name of a file object or resource into
	    ///   an item identifier list. The display name is parsed only within the specified folder.
	    /// </summary>
		[PreserveSig]
		int ParseDisplayName ( IntPtr hwnd, IntPtr pbc, [ MarshalAs ( UnmanagedType.LPWStr ) ] string pszDisplayName, ref UInt32 pchEaten, out IntPtr ppidl, ref SFGAO pdwAttributes );

	    /// <summary>
		///   The ISF.EnumObjects method returns an <see cref="P:Pegasus.Windows.API.Interfaces.IEnumIDList" /> object that can
		///   be used to enumerate the objects in the folder.
	    /// </summary>
		IntPtr EnumObjects ( IntPtr hWnd, SHCONTF grfFlags );

	    /// <summary>
		///   The BindToObject method returns an interface pointer to a Shell folder object that is a subfolder
		///   of the parent. This function returns a handler for the subfolder, but that handler may expose
		///   properties and methods in addition to those defined for the Shell folder object.
	    /// </summary>
	    IntPtr BindToObject ( IntPtr pidl, IntPtr bindContext, ref Guid riid );

	    /// <summary>
		///   The BindToStorage method returns an interface pointer to the specified interface for a non-file
		///   subobject of a background task folder.
	    /// </summary>
		[PreserveSig]
		int BindToStorage ( IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv );

	    /// <summary>
		///   The ISF.CompareIDs method determines the relative order of two file objects or folders,
		///   given their item identifier lists.
	    /// </summary>
		[PreserveSig]
		int CompareIDs ( IntPtr lParam, IntPtr pidl1, IntPtr pidl2 );

	    /// <summary>
		///   The ISF.CreateViewObject method requests an object that the calling application can use
		///   to manipulate the view.
	    /// </summary>
		[PreserveSig]
		int CreateViewObject ( IntPtr hwndOwner, ref Guid riid, out IntPtr ppv );

	    /// <summary>
		///  The ISF.GetAttributesOf method request the file attributes of a set of items in a folder. The attributes
		/// requested are specified by using a given mask that requests the desired attributes. Attributes are set for
		/// any item in the folder whether the caller requested it or not, so the caller must still test for those
		/// attributes they are interested in.
	    /// </summary>
		[PreserveSig]
		UInt32 GetAttributesOf ( UInt32 cidl, [ MarshalAs ( UnmanagedType.LPArray ) ] IntPtr[ ] apidl, ref SFGAO attributes );

	    /// <summary>
		///  The ISF.GetUIObjectOf method returns an interface pointer of a requested type that can be used
		/// to perform actions on the specified objects. GetUIObjectOf can be used for cases such as returning
		/// an <see cref="P:Pegasus.Windows.API.Interfaces.IDropTarget" /> object that is used in drag-and-drop
		/// operations.
	    /// </summary>
		[PreserveSig]
		int GetUIObjectOf ( IntPtr hwndOwner, UInt32 cidl, [ MarshalAs ( UnmanagedType.LPArray ) ] IntPtr[ ] apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv );

	    /// <summary>
		///   The ISF.GetDisplayNameOf method retrieves the display name for the specified
		///   file object or subfolder. The display name returned is affected by the type of
		///   name specified by the uFlags parameter. Unless the name is only for in-folder
		///   use, it must uniquely identify the file object or subfolder within the context
		///   of the folder. That is, the relative name string returned by ISF.GetDisplayNameOf
		///   can be passed to ISF.ParseDisplayName.
	    /// </summary>
		[PreserveSig]
		UInt32 GetDisplayNameOf ( IntPtr pidl, SHGNO uFlags, IntPtr strRet );

	    /// <summary>
		///   The ISF.SetNameOf method sets the display name of a file object or subfolder,
		///   changing the item identifier in the process.
	    /// </summary>
		[PreserveSig]
		int SetNameOf ( IntPtr hwnd, IntPtr pidl, [ MarshalAs ( UnmanagedType.LPWStr ) ] string pszName, SHGNO uFlags, out IntPtr ppidlOut );
	}
}
