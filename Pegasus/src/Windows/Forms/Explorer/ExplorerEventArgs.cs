using System;

namespace Pegasus.Windows.Forms.Explorer
{
	/// <summary>
	/// Event data that names an explorer node.
	/// </summary>
	public class ExplorerEventArgs : EventArgs
	{
		private ExplorerNode m_node;

		/// <summary>
		/// Initializes a new instance for the node.
		/// </summary>
		/// <param name="node">The node the event is about.</param>
		public ExplorerEventArgs( ExplorerNode node )
		{
			m_node = node;
		}

		/// <summary>
		/// Gets the node the event is about.
		/// </summary>
		public ExplorerNode Node
		{
			get { return m_node; }
		}
	}
}
