using System;

namespace Pegasus.Windows.Forms.Explorer
{
	/// <summary>
	/// A keyed node of the explorer. Its child nodes can be loaded when they are first needed: the
	/// LoadingChildNodes handlers fill ChildNodes, and LoadChildNodes adds them to the tree.
	/// </summary>
	public class ExplorerNode
	{
		private string m_key;
		private string m_text;
		private int m_imageIndex;
		private bool m_showInTree = true;
		private bool m_loadChildrenOnDemand;
		private bool m_childrenLoadded;
		private ExplorerNode m_parent;
		private IExplorerTree m_tree;
		private ExplorerNodeCollection m_childNodes = new ExplorerNodeCollection();

		/// <summary>
		/// Raised by LoadChildNodes, so that the handler adds the child nodes to ChildNodes.
		/// </summary>
		public event EventHandler<ExplorerEventArgs> LoadingChildNodes;

		/// <summary>
		/// Gets or sets the key, unique in the tree.
		/// </summary>
		public string Key
		{
			get { return m_key; }
			set { m_key = value; }
		}

		/// <summary>
		/// Gets or sets the text shown for the node.
		/// </summary>
		public string Text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		/// <summary>
		/// Gets or sets the index of the node's image in the tree's image list.
		/// </summary>
		public int ImageIndex
		{
			get { return m_imageIndex; }
			set { m_imageIndex = value; }
		}

		/// <summary>
		/// Gets or sets whether the tree shows the node; true by default.
		/// </summary>
		public bool ShowInTree
		{
			get { return m_showInTree; }
			set { m_showInTree = value; }
		}

		/// <summary>
		/// Gets or sets whether the child nodes are loaded only when the node is expanded.
		/// </summary>
		public bool LoadChildrenOnDemand
		{
			get { return m_loadChildrenOnDemand; }
			set { m_loadChildrenOnDemand = value; }
		}

		/// <summary>
		/// Gets or sets whether the child nodes are in the tree.
		/// </summary>
		public bool ChildrenLoadded
		{
			get { return m_childrenLoadded; }
			set { m_childrenLoadded = value; }
		}

		/// <summary>
		/// Gets or sets the parent node; null for a node at the root of the tree.
		/// </summary>
		public ExplorerNode Parent
		{
			get { return m_parent; }
			set { m_parent = value; }
		}

		/// <summary>
		/// Gets or sets the tree the child nodes are loaded into; the tree's AddNode sets it.
		/// </summary>
		public IExplorerTree Tree
		{
			get { return m_tree; }
			set { m_tree = value; }
		}

		/// <summary>
		/// Gets the child nodes of the last load.
		/// </summary>
		public ExplorerNodeCollection ChildNodes
		{
			get { return m_childNodes; }
		}

		/// <summary>
		/// Loads the child nodes: clears ChildNodes, raises LoadingChildNodes and adds the nodes the
		/// handlers put in ChildNodes to the tree.
		/// </summary>
		public void LoadChildNodes()
		{
			m_childNodes.Clear();
			if( LoadingChildNodes != null )
			{
				LoadingChildNodes( this, new ExplorerEventArgs( this ) );
			}

			foreach( ExplorerNode node in m_childNodes )
			{
				node.Parent = this;
				m_tree.AddNode( node );
			}
			m_childrenLoadded = true;
		}
	}
}
