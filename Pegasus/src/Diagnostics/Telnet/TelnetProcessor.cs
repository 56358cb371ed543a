/*
 * Runs one telnet session on its own thread. The constructor wraps the client's stream in a reader
 * and a writer that use TelnetEncoding, registers the built-in commands and then any custom ones,
 * and starts Execute. Execute prints a ">>" prompt and reads a line through HandleInputCharacters,
 * which handles backspace, tab completion and up/down history. It then sends the first word to the
 * matching command, with the other words as arguments. Commands are kept by name in one list and
 * by name or shortcut in a second, which is used for lookup and completion. Stop can be called
 * from the loop's end or from outside, and it shuts the session down only once.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Threading;

using log4net;

namespace Pegasus.Diagnostics.Telnet
{
	internal class TelnetProcessor
	{
		private ILog m_log = LogManager.GetLogger( typeof( TelnetProcessor ) );

		private TcpClient m_tcpClient;
		private StreamReader m_inStream;
		private StreamWriter m_outStream;
		private Thread m_workingThread;

		/// <summary>
		/// Set only by Stop, under a lock on this object; Execute checks it before each prompt.
		/// </summary>
		private bool m_done;

		private CommandListen m_commandListen = new CommandListen();

		/// <summary>
		/// Lines in the order they were first entered; a repeated line is not added again.
		/// </summary>
		private ArrayList m_historyCommands = new ArrayList();

		private SortedList m_commandsList = new SortedList();
		/// <summary>
		/// Names and shortcuts together. SortedList keeps the keys in order, and
		/// HandleCommandCompletion relies on that to stop early.
		/// </summary>
		private SortedList m_allCommandsList = new SortedList();

		//---------------------------------------------------------------------
		public TelnetProcessor( TcpClient tcpClient, ArrayList customCommands )
		{
			ParamCode.AssertNotNull( tcpClient, "tcpClient" );

			m_tcpClient = tcpClient;

			NetworkStream stream = tcpClient.GetStream();
			m_inStream = new StreamReader( stream, new Pegasus.Text.TelnetEncoding() );
			m_outStream = new StreamWriter( stream, new Pegasus.Text.TelnetEncoding() );
			m_outStream.AutoFlush = true;

			// Built-ins go in first, so a custom command whose name is already taken is skipped
			// and does not replace a built-in.
			AddTelnetCommands( new ITelnetCommand[] {
				new CommandQuit(this),
				new CommandHelp(this),
				m_commandListen,
				new CommandTrace(),
				new CommandVersion()
				} 
			);

			if ( customCommands != null && customCommands.Count > 0 )
			{
				// ToArray throws InvalidCastException if any element is not an ITelnetCommand.
				AddTelnetCommands( (ITelnetCommand[]) customCommands.ToArray( typeof(ITelnetCommand) ) );
			}

			// The thread starts only after both lists are filled.
			m_workingThread = new Thread( new ThreadStart( Execute ) );
			m_workingThread.Name = "Telnet Worker Thread: " + GetHashCode().ToString();
			m_workingThread.Start();
		}

		//---------------------------------------------------------------------
		public SortedList Commands
		{
			get { return m_commandsList; }
		}

		//---------------------------------------------------------------------
		public SortedList AllCommands
		{
			get { return m_allCommandsList; }
		}

		//---------------------------------------------------------------------
		public bool Stopped
		{
			get { return m_done; }
		}

		//---------------------------------------------------------------------
		public void Stop()
		{
			// The flag is set before the stream is closed, so the loop exits instead of waiting
			// for more input. A failing read ends in Execute's catch. The session and the service
			// may both stop it, so only the first call closes.
			lock ( this )
			{
				if ( m_done )
				{
					return;
				}
				m_done = true;
			}
			
			m_commandListen.Stop();

			// Closing the client closes its stream too; GetStream would throw once a reset
			// connection has left the socket unconnected.
			m_tcpClient.Close();
		}

		//---------------------------------------------------------------------
		public void AddTelnetCommands( ITelnetCommand[] commands )
		{
			// The first command registered under a name keeps it. A later command's shortcuts are
			// still added when they are free, even if its own name was skipped.
			foreach ( ITelnetCommand cmd in commands )
			{
				string command = cmd.Command;

				if ( !m_commandsList.Contains( command ) )
				{
					m_commandsList.Add( command, cmd );
					m_allCommandsList.Add( command, cmd );
				}

				string[] shortCuts = cmd.CommandShortCuts;
				if ( shortCuts != null )
				{
					foreach ( string shortCut in shortCuts )
					{
						if ( !m_allCommandsList.Contains( shortCut ) )
						{
							m_allCommandsList.Add( shortCut, cmd );
						}
					}
				}
			}
		}

		private void Execute()
		{
			try 
			{
				m_outStream.WriteLine();
				while ( !m_done )
				{
					m_outStream.Write(">>");
					m_outStream.Flush();

					string commandLine = HandleInputCharacters();
					if ( commandLine == null )
					{
						// The client closed its side, so the session ends.
						break;
					}

					// An empty line just prompts again; a line that starts with '#' is logged but
					// not run.
					if ( commandLine != null && commandLine.Length > 0 )
					{
						m_log.DebugFormat( "Execute() saw command \"{0}\"", commandLine );

						if ( commandLine[0] != '#' )
						{
							ProcessText( commandLine );
						}

						m_log.DebugFormat( "Execute() finished processing command \"{0}\"", commandLine );
					}
				}	
			}
			catch( Exception e )
			{
				m_log.Error( "Execute() caught a general exception", e );
			}
			finally
			{
				// However the loop ends, the connection is closed and listening stops.
				Stop();
			}
		}

		#region handle input / command completion / history commands...
		/// <summary>
		/// Reads one character at a time until a line feed (10); carriage returns (13) are dropped,
		/// so CR LF and LF end a line alike. Returns the trimmed line, or null once Read reports
		/// end of stream. historyIndex 0 is the line being typed, and each Up moves one entry
		/// older.
		/// </summary>
		private string HandleInputCharacters()
		{
			int c = -1;

			StringBuilder input = new StringBuilder();
			int historyIndex = 0;
			do
			{
				c = m_inStream.Read();

				if ( c == -1 )
				{
					// Connection closed by remote host
					return null;
				}
				else
				{
					// Writes a space over one cell and steps back over it.
					if ( c == 8 && input.Length > 0 )	// BackSpace
					{
						ClearInputLine( 1 );
						input.Remove( input.Length - 1, 1 );
						historyIndex = 0;
					}
					else if ( c == 9 && input.Length > 0 ) // TAB 
					{
						string cmd = HandleCommandCompletion( input.ToString() );
						if ( cmd != null )
						{
							MoveCommandToOutStream( cmd );
							input = new StringBuilder().Append( cmd );
						}
						else
						{
							MoveCommandToOutStream( input.ToString() );
						}

						historyIndex = 0;
					} 
					else if ( c == 27 ) // ESCAPE
					{
						// Only ESC [ A (up) and ESC [ B (down) are acted on; any other sequence is
						// read and dropped.
						c = m_inStream.Read(); // Read in [
						if ( c == 91 )
						{
							c = m_inStream.Read();
							if ( c == 65 ) // UP
							{
								// With 3 history entries, a fourth Up keeps the index at 3, so the
								// oldest entry stays shown.
								if ( historyIndex < m_historyCommands.Count )
								{
									historyIndex ++;
								}

								ShowEnteredCommand( historyIndex, ref input );
							} 
							else if ( c == 66 ) // DOWN
							{
								if ( historyIndex > 0 )
								{
									historyIndex --;
								}

								// Going down to 0 leaves the last shown entry in place, because
								// ShowEnteredCommand ignores index 0.
								ShowEnteredCommand( historyIndex, ref input );
							}
						}
					}
					else if ( c != 13 && c != 8 ) //Handle ENTER; a BackSpace on an empty line is dropped
					{
						// The final line feed is appended too, and the Trim below removes it.
						input.Append( (char) c );

						historyIndex = 0;
					}
				}
			} 
			while ( c != 10 ) ;

			string commandLine = input.ToString().Trim();
			AddToHistory( commandLine );

			return commandLine;
		}

		private void ProcessText( string text )
		{
			// Split always returns at least one element. Double spaces give empty arguments: "cmd
			// x" gives args {"", "x"}. Lookup needs an exact, case-sensitive key.
			string[] words = text.Split( ' ' );

			int nWords = words.Length;
			if ( nWords > 0 )
			{
				string[] args = new string[nWords - 1];

				string cmd = words[0].Trim();
				if ( nWords > 1 )
				{
					for ( int i = 1; i < nWords; i ++ )
					{
						args[ i - 1 ] = words[i].Trim();
					}
				}

				ITelnetCommand telnetCommand = (ITelnetCommand) m_allCommandsList[ cmd ];
				if ( telnetCommand != null )
				{
					try
					{
						// A command's exception is written to the client with its stack trace, and
						// the session goes on.
						telnetCommand.ExecCommand( m_outStream, args );
					}
					catch ( Exception e )
					{
						m_outStream.WriteLine();
						m_outStream.WriteLine( "Exception processing command {0}: {1}", cmd, e.Message );
						m_outStream.WriteLine( e.StackTrace );
						m_outStream.WriteLine();
					}
				}
				else
				{
					m_outStream.WriteLine();
					m_outStream.WriteLine( "Unknown command " + cmd );
					m_outStream.WriteLine();
				}
			}
		}

		/// <summary>
		/// Writes n spaces and then n backspaces, blanking n cells while leaving the cursor where
		/// it started.
		/// </summary>
		private void ClearInputLine( int numberOfChars )
		{
			for ( int i = 0; i < numberOfChars; i ++ )
			{
				m_outStream.Write( ' ' );
			}

			for ( int i = 0; i < numberOfChars; i ++ )
			{
				m_outStream.Write( (char) 8 );
			}

			m_outStream.Flush();
		}

		private void MoveCommandToOutStream( string theCommand )
		{
			// "\r" goes back to column 0 so the prompt and the command are redrawn over the old
			// line after 80 cells are cleared.
			m_outStream.Write( "\r>>" );
			m_outStream.Flush();

			ClearInputLine( 80 );
			m_outStream.Write( theCommand );
			m_outStream.Flush();
		}

		private void ShowEnteredCommand( int reverseIndex, ref StringBuilder textBuilder )
		{
			if ( reverseIndex > 0 && reverseIndex <= m_historyCommands.Count && m_historyCommands.Count > 0 )
			{
				// reverseIndex 1 is the newest entry: with Count 3, index 1 reads element 2 and
				// index 3 reads element 0.
				string historyCommand = (string) m_historyCommands[ m_historyCommands.Count - reverseIndex ];

				MoveCommandToOutStream( historyCommand );
				// Through ref, this replaces the caller's builder, so further typing extends the
				// command that was recalled.
				textBuilder = new StringBuilder().Append( historyCommand );
			}
		}

		/// <summary>
		/// Lowercases the fragment and returns the first sorted key that starts with it. It stops
		/// at the first key that sorts after the fragment without matching. For keys help, history,
		/// quit: "hi" gives history, "h" gives help, and "hz" stops at quit and returns null.
		/// </summary>
		private string HandleCommandCompletion( string commandFragment )
		{
			commandFragment = commandFragment.ToLower();
			foreach ( string command in m_allCommandsList.Keys )
			{
				if ( command.StartsWith( commandFragment ) )
				{
					return command;
				}
				else
				{
					if ( commandFragment.CompareTo( command ) < 0 )
					{
						break;
					}
				}
			}

			return null;
		}

		private void AddToHistory( string command )
		{
			if ( command != null && command.Length > 0 && !m_historyCommands.Contains( command ) )
			{
				m_historyCommands.Add( command );
			}
		}
		#endregion
	}
}
