/*
 * Contract for a list view of explorer nodes, covering view mode, shown nodes, image lists and
 * selection.
 */
using System.Windows.Forms;

namespace Pegasus.Windows.Forms.Explorer
{
	public interface IExplorerList
	{
		View View { get; set; }

		void SetNodes ( ExplorerNodeCollection nodes );

		void SetImageList (
			ImageList smallImageList,
			ImageList largeImageList );

		ExplorerNode[] SelectedListNodes { get; set; }
	}
}
