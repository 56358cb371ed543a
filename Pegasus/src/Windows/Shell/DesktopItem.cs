using Pegasus;
using Pegasus.Windows.API.Enumerations;

namespace Pegasus.Windows.Shell
{
	/// <summary>
	/// Represents the desktop folder.
	/// </summary>
	public class DesktopItem : FolderItem
	{
        /// <summary>
        /// Creates a new instance of DesktopItem.
        /// </summary>
		public DesktopItem() 
            : base(Shell.Pidl.GetSpecialFolder(CSIDL.DESKTOP), WindowsShell.RootShellFolder)
		{		
		}
	}
}
