#region References
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Pegasus.Windows.API.Enumerations;
#endregion

namespace Pegasus.Windows.API.Interfaces
{
	/// <summary>
	///   IImageList interface declaration.
	/// </summary>
	/// <remarks>
	///   Interface for manipulate with native imagelist object.
	/// </remarks>
	[ComImport]
	[Guid ( "46EB5926-582E-4017-9FDF-E8998DAA0950" ) ]
	[InterfaceType (ComInterfaceType.InterfaceIsIUnknown ) ]
	public interface IImageList
	{
	    /// <summary>The native Add method.</summary>
		[PreserveSig]
		uint Add ( IntPtr hImage, IntPtr hMask, ref int index );

	    /// <summary>The native ReplaceIcon method.</summary>
		[PreserveSig]
		uint ReplaceIcon ( int i, IntPtr hicon, ref int pi );

	    /// <summary>The native SetOverlayImage method.</summary>
		[PreserveSig]
		uint SetOverlayImage ( int iImage, int iOverlay );

	    /// <summary>The native Replace method.</summary>
		[PreserveSig]
		uint Replace ( int i, IntPtr hbmImage, IntPtr hbmMask );

	    /// <summary>The native AddMasked method.</summary>
		[PreserveSig]
		uint AddMasked ( IntPtr hbmImage, IntPtr crMask, ref int pi );

	    /// <summary>The native Draw method.</summary>
		[PreserveSig]
		uint Draw ( IntPtr imldp );

	    /// <summary>The native Remove method.</summary>
		[PreserveSig]
		uint Remove ( int i );

	    /// <summary>The native GetIcon method.</summary>
		IntPtr GetIcon ( int i, ILD flags );

	    /// <summary>The native GetImageInfo method.</summary>
		[PreserveSig]
		uint GetImageInfo ( int i, IntPtr ImageInfo );

	    /// <summary>The native Copy method.</summary>
		[PreserveSig]
		uint Copy ( int iDst, IntPtr unkSrc, int iSrc, uint uFlags );

	    /// <summary>The native Merge method.</summary>
		[PreserveSig]
		uint Merge ( int i1, IntPtr unk2, int i2, int dx, int dy, [ MarshalAs ( UnmanagedType.LPStruct ) ] Guid riid, ref IntPtr pv );

	    /// <summary>The native Clone method.</summary>
		[PreserveSig]
		uint Clone ( [ MarshalAs ( UnmanagedType.LPStruct ) ] Guid riid, ref IntPtr pv );

	    /// <summary>The native GetImageRect method.</summary>
		[PreserveSig]
		uint GetImageRect ( int i, IntPtr rc );

	    /// <summary>The native GetIconSize method.</summary>
		[PreserveSig]
		uint GetIconSize ( ref int cx, ref int cy );

	    /// <summary>The native SetIconSize method.</summary>
		[PreserveSig]
		uint SetIconSize ( int cx, int cy );

	    /// <summary>The native GetImageCount method.</summary>
		[PreserveSig]
		uint GetImageCount ( ref int pi );

	    /// <summary>The native SetImageCount method.</summary>
		[PreserveSig]
		uint SetImageCount ( int uNewCount );

	    /// <summary>The native SetBkColor method.</summary>
		[PreserveSig]
		uint SetBkColor ( IntPtr clrBk, IntPtr clr );

	    /// <summary>The native GetBkColor method.</summary>
		[PreserveSig]
		uint GetBkColor ( ref IntPtr clr );

	    /// <summary>The native BeginDrag method.</summary>
		[PreserveSig]
		uint BeginDrag ( int iTrack, int dxHotspot, int dyHotspot );

	    /// <summary>The native EndDrag method.</summary>
		[PreserveSig]
		uint EndDrag ( );

	    /// <summary>The native DragEnter method.</summary>
		[PreserveSig]
		uint DragEnter ( IntPtr hwndLock, int x, int y );

	    /// <summary>The native DragLeave method.</summary>
		[PreserveSig]
		uint DragLeave ( IntPtr hwndLock );

	    /// <summary>The native DragMove method.</summary>
		[PreserveSig]
		uint DragMove ( int x, int y );

	    /// <summary>The native SetDragCursorImage method.</summary>
		[PreserveSig]
		uint SetDragCursorImage ( IntPtr unk, int iDrag, int dxHotspot, int dyHotspot );

	    /// <summary>The native DragShowNoLock method.</summary>
		[PreserveSig]
		uint DragShowNolock ( int fShow );

	    /// <summary>The native GetDragImage method.</summary>
		[PreserveSig]
		uint GetDragImage ( IntPtr pt, IntPtr ptHotspot, [ MarshalAs ( UnmanagedType.LPStruct ) ] Guid riid, ref IntPtr pv );

	    /// <summary>The native GetItemFlags method.</summary>
		[PreserveSig]
		uint GetItemFlags ( int i, ref uint dwFlags );

	    /// <summary>The native GetOverlatyImage method.</summary>
		[PreserveSig]
		uint GetOverlayImage ( int iOverlay, ref int iIndex );
	}
}
