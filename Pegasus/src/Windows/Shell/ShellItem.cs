/*
 * Wraps a shell item identifier and, while being built, reads its display name, hidden attribute,
 * icon and icon index through one SHGetFileInfo call, caching them for the read-only properties;
 * the finished item is then handed to WindowsShell.NewShellItem. Dispose releases the identifier.
 */
namespace Pegasus.Windows.Shell
{
	using System;
	using System.Runtime.InteropServices;
	using System.Drawing;
	using Pegasus.Windows.API;
	using Pegasus.Windows.API.Interfaces;
	using Pegasus.Windows.API.Enumerations;
	using Pegasus.Windows.API.Structures;

	public abstract class ShellItem : IDisposable
	{
		public ShellItem(Pidl pidl)
		{
			// The initializer is virtual, so an override runs before any derived constructor body
			// has set that class's fields.
			InitizlizeShellItem(pidl);
		}
		protected Pidl Pidl { get { return m_pidl; } }
		public virtual string Name { get { return m_name; } }
		public bool IsHidden { get { return m_isHidden; } }
		public virtual Icon Icon { get { return m_icon; } }
		public virtual int ImageIndex { get { return m_imageIndex; } }
		
		protected virtual IShellFolder RootShellFolder { get { return WindowsShell.RootShellFolder; } }

		public virtual void Dispose()
		{
			if (m_pidl != null)
			{
				m_pidl.Dispose();
				// Clearing the field makes a second Dispose call do nothing.
				m_pidl = null;
			}
		}
		protected virtual void InitizlizeShellItem(Pidl pidl)
		{
			// Initialize item
			m_pidl = pidl;
			SHFILEINFO shFileInfo = new SHFILEINFO();
			Shell32.SHGetFileInfo(
					m_pidl, FILE_ATTRIBUTE.NONE, ref shFileInfo, Marshal.SizeOf(typeof(SHFILEINFO)),
					SHGFI.ATTRIBUTES | SHGFI.DISPLAYNAME | SHGFI.ICON | SHGFI.PIDL);
			m_name = shFileInfo.DisplayName;
			// The attribute mask is filled because SHGFI.ATTRIBUTES was requested in the call
			// above.
			m_isHidden = ((shFileInfo.Attributes & SFGAO.HIDDEN) != 0);
			// The copy owns a handle of its own, so the one the shell handed out is destroyed here.
			m_icon = (Icon)Icon.FromHandle(shFileInfo.hIcon).Clone();
			Shell32.DestroyIcon(shFileInfo.hIcon);
			m_imageIndex = shFileInfo.IconIndex;
			WindowsShell.NewShellItem(this);
		}
		
		
		// Private data members

		private Pidl			m_pidl;
		private string			m_name;
		private bool			m_isHidden;
		private Icon			m_icon;
		private int				m_imageIndex = -1;
	}
}
