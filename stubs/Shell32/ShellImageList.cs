// Stand-in for the shell's system image list on Linux: two plain placeholder icons drawn with
// System.Drawing, a folder at index 0 and a file at index 1, at the size of the requested list.
#region References
using System;
using System.Drawing;
using System.Runtime.InteropServices;

using Pegasus.Windows.API.Enumerations;
using Pegasus.Windows.API.Interfaces;
#endregion

namespace Pegasus.Windows.API
{
	/// <summary>
	///   The system image list of placeholder icons (Linux stand-in).
	/// </summary>
	[ComVisible ( true ) ]
	internal class ShellImageList : IImageList
	{
		private int m_size;

		internal ShellImageList ( SHIL size )
		{
			int[ ] sizes = { 32, 16, 48, 16, 256 };
			m_size = sizes[ ( int ) size ];
		}

		/// <summary> Draws the folder (index 0) or file (index 1) icon and returns its handle. </summary>
		internal static IntPtr GetIcon ( int index, int size )
		{
			using ( Bitmap bitmap = new Bitmap ( size, size ) )
			using ( Graphics graphics = Graphics.FromImage ( bitmap ) )
			{
				int unit = Math.Max ( size / 16, 1 );
				if ( index == 0 )
				{
					graphics.FillRectangle ( Brushes.Goldenrod, unit, 2 * unit, 6 * unit, 2 * unit );
					graphics.FillRectangle ( Brushes.Gold, unit, 3 * unit, 14 * unit, 11 * unit );
					graphics.DrawRectangle ( Pens.DarkGoldenrod, unit, 3 * unit, 14 * unit - 1, 11 * unit - 1 );
				}
				else
				{
					graphics.FillRectangle ( Brushes.White, 3 * unit, unit, 10 * unit, 14 * unit );
					graphics.DrawRectangle ( Pens.Gray, 3 * unit, unit, 10 * unit - 1, 14 * unit - 1 );
					for ( int line = 4; line < 13; line += 2 )
					{
						graphics.FillRectangle ( Brushes.LightGray, 5 * unit, line * unit, 6 * unit, unit );
					}
				}
				return bitmap.GetHicon ( );
			}
		}

		/// <summary>
		/// The flags are ignored, and any index other than 0 gives the file icon. The shell's image
		/// list honours the ILD drawing flags and fails for an index it does not hold.
		/// </summary>
		public IntPtr GetIcon ( int i, ILD flags )
		{
			return GetIcon ( i, m_size );
		}

		public uint GetImageCount ( ref int pi )
		{
			// This is always two here, while the shell's system image list holds many icons and
			// grows as the shell adds them.
			pi = 2;
			return Shell32.S_OK;
		}

		public uint GetIconSize ( ref int cx, ref int cy )
		{
			cx = cy = m_size;
			return Shell32.S_OK;
		}

		// Changing the list or drawing with it is not supported.
		public uint Add ( IntPtr hImage, IntPtr hMask, ref int index ) { throw new COMException ( "Add", Shell32.E_NOTIMPL ); }
		public uint ReplaceIcon ( int i, IntPtr hicon, ref int pi ) { return NotImplemented; }
		public uint SetOverlayImage ( int iImage, int iOverlay ) { return NotImplemented; }
		public uint Replace ( int i, IntPtr hbmImage, IntPtr hbmMask ) { return NotImplemented; }
		public uint AddMasked ( IntPtr hbmImage, IntPtr crMask, ref int pi ) { return NotImplemented; }
		public uint Draw ( IntPtr imldp ) { return NotImplemented; }
		public uint Remove ( int i ) { return NotImplemented; }
		public uint GetImageInfo ( int i, IntPtr ImageInfo ) { return NotImplemented; }
		public uint Copy ( int iDst, IntPtr unkSrc, int iSrc, uint uFlags ) { return NotImplemented; }
		public uint Merge ( int i1, IntPtr unk2, int i2, int dx, int dy, Guid riid, ref IntPtr pv ) { return NotImplemented; }
		public uint Clone ( Guid riid, ref IntPtr pv ) { return NotImplemented; }
		public uint GetImageRect ( int i, IntPtr rc ) { return NotImplemented; }
		public uint SetIconSize ( int cx, int cy ) { return NotImplemented; }
		public uint SetImageCount ( int uNewCount ) { return NotImplemented; }
		public uint SetBkColor ( IntPtr clrBk, IntPtr clr ) { return NotImplemented; }
		public uint GetBkColor ( ref IntPtr clr ) { return NotImplemented; }
		public uint BeginDrag ( int iTrack, int dxHotspot, int dyHotspot ) { return NotImplemented; }
		public uint EndDrag ( ) { return NotImplemented; }
		public uint DragEnter ( IntPtr hwndLock, int x, int y ) { return NotImplemented; }
		public uint DragLeave ( IntPtr hwndLock ) { return NotImplemented; }
		public uint DragMove ( int x, int y ) { return NotImplemented; }
		public uint SetDragCursorImage ( IntPtr unk, int iDrag, int dxHotspot, int dyHotspot ) { return NotImplemented; }
		public uint DragShowNolock ( int fShow ) { return NotImplemented; }
		public uint GetDragImage ( IntPtr pt, IntPtr ptHotspot, Guid riid, ref IntPtr pv ) { return NotImplemented; }
		public uint GetItemFlags ( int i, ref uint dwFlags ) { return NotImplemented; }
		public uint GetOverlayImage ( int iOverlay, ref int iIndex ) { return NotImplemented; }

		private const uint NotImplemented = unchecked ( ( uint ) Shell32.E_NOTIMPL );
	}
}
