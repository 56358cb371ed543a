using Pegasus.Windows.API.Interfaces;

namespace Pegasus.Windows.Shell
{
	/// <summary>
	/// Represents a folder of the shell namespace.
	/// </summary>
	public class FolderItem : ShellItem
	{
        /// <summary>
        /// Creates a new instance of FolderItem.
        /// </summary>
        /// <param name="pidl">The Pidl of the folder.</param>
        /// <param name="shellFolder">The IShellFolder of the folder.</param>
		public FolderItem(Pidl pidl, IShellFolder shellFolder)
            : base(pidl)
		{
			m_shellFolder = shellFolder;
		}

        /// <summary>
        /// Gets the IShellFolder of the folder.
        /// </summary>
		protected IShellFolder ShellFolder { get { return m_shellFolder; } }

		private IShellFolder m_shellFolder;
	}
}
