using System;

namespace Pegasus.Windows.Forms.Explorer
{
	/// <summary>
	/// Thrown when an explorer view is asked for something it cannot do.
	/// </summary>
	[Serializable]
	public class ExplorerViewException : PegasusException
	{
		/// <summary>
		/// Initializes a new instance with the message.
		/// </summary>
		/// <param name="message">The message, a format string for args.</param>
		/// <param name="args">The arguments to format.</param>
		public ExplorerViewException( string message, params object[] args ) : base( message, args )
		{
		}
	}
}
