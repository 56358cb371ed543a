using System;
using System.Collections;
using System.IO;

namespace Pegasus.Diagnostics.Telnet
{
	/// <summary>
	/// Telnet command that lists the commands of the session or shows the details of one.
	/// </summary>
	internal class CommandHelp : ITelnetCommand
	{
		private TelnetProcessor m_processor;

		public CommandHelp( TelnetProcessor processor )
		{
			m_processor = processor;
		}

		#region ITelnetCommand Members

		public string Command
		{
			get { return "help"; }
		}

		public string[] CommandShortCuts
		{
			get { return null; }
		}

		public void ExecCommand( TextWriter writer, string[] args )
		{
			writer.WriteLine();
			if ( args.Length == 0 )
			{
				foreach ( DictionaryEntry entry in m_processor.Commands )
				{
					writer.WriteLine( "{0,-10} {1}", entry.Key, ( (ITelnetCommand) entry.Value ).GetHelp() );
				}
			}
			else
			{
				// Shortcuts are in the full list too, so "help tr" shows the trace command.
				ITelnetCommand command = (ITelnetCommand) m_processor.AllCommands[ args[0] ];
				if ( command != null )
				{
					command.ShowDetailedHelp( writer );
				}
				else
				{
					writer.WriteLine( "Unknown command " + args[0] );
				}
			}
			writer.WriteLine();
		}

		public string GetHelp()
		{
			return "List the commands, or show the details of one.";
		}

		public void ShowDetailedHelp( TextWriter writer )
		{
			writer.WriteLine( "Command: help" );
			writer.WriteLine( "Usage: help [ command ]" );
			writer.WriteLine();
			writer.WriteLine( "Description:  List the commands, or show the details of one." );
		}

		#endregion
	}
}
