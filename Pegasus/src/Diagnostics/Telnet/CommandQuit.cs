/*
 * Telnet "quit" command: it writes a farewell to the session and stops the TelnetProcessor given
 * at construction. It ignores any arguments and has no short cuts.
 */
using System;
using System.IO;

namespace Pegasus.Diagnostics.Telnet
{
	/// <summary>
	/// Telnet command that ends the session.
	/// </summary>
	internal class CommandQuit : ITelnetCommand
	{
		private TelnetProcessor m_processor;

		public CommandQuit( TelnetProcessor processor )
		{
			m_processor = processor;
		}

		#region ITelnetCommand Members

		public string Command
		{
			get { return "quit"; }
		}

		public string[] CommandShortCuts
		{
			get { return null; }
		}

		public void ExecCommand( TextWriter writer, string[] args )
		{
			// The farewell is written before the processor is stopped, so it is sent first.
			writer.WriteLine( "Bye." );
			m_processor.Stop();
		}

		public string GetHelp()
		{
			return "Close this telnet session.";
		}

		public void ShowDetailedHelp( TextWriter writer )
		{
			writer.WriteLine( "Command: quit" );
			writer.WriteLine( "Usage: quit" );
			writer.WriteLine();
			writer.WriteLine( "Description:  Close this telnet session." );
		}

		#endregion
	}
}
