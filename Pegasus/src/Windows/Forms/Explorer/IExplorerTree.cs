/*
 * Contract for a tree of explorer nodes that are added, removed, cleared by parent, looked up by
 * key or path, and selected, with an AfterSelect event.
 */
using System;
using System.Windows.Forms;

namespace Pegasus.Windows.Forms.Explorer
{
	public interface IExplorerTree
	{
		void AddNode ( ExplorerNode node );

		void RemoveNode ( ExplorerNode node );

		void RemoveNodeChildren ( ExplorerNode parentNode );

		ExplorerNode GetNodeByKey ( string key );

		ExplorerNode GetNodeByPath ( string path );

		void SetImageList (
			ImageList imageList );

		ExplorerNode SelectedTreeNode { get; set; }

		event EventHandler<ExplorerEventArgs> AfterSelect;
	}
}
