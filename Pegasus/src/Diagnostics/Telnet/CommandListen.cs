/*
 * Telnet command that adds a TextWriterTraceListener writing to the session's writer, so Trace
 * output from the whole process appears in the session. The listener is removed on "listen off" or
 * on Stop. Only one listener is held in m_listener: a second "listen" while one is active does
 * nothing and prints nothing.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Pegasus.Diagnostics.Telnet
{
	/// <summary>
	/// Telnet command that streams the trace output of this process into the session.
	/// </summary>
	internal class CommandListen : ITelnetCommand
	{
		private TextWriterTraceListener m_listener;

		#region ITelnetCommand Members

		public string Command
		{
			get { return "listen"; }
		}

		public string[] CommandShortCuts
		{
			get { return null; }
		}

		public void ExecCommand( TextWriter writer, string[] args )
		{
			// "off" is matched without regard to case. Any other first argument counts as a plain
			// listen. "listen off" prints its message even when nothing was listening.
			if ( args.Length > 0 && args[0].ToLower() == "off" )
			{
				Stop();
				writer.WriteLine( "Listening stopped." );
			}
			else if ( m_listener == null )
			{
				// The listener holds this call's writer until Stop takes it out of the
				// process-wide Trace.Listeners.
				m_listener = new TextWriterTraceListener( writer, "Telnet" );
				Trace.Listeners.Add( m_listener );
				writer.WriteLine( "Listening to trace output, \"listen off\" stops." );
			}
		}

		public string GetHelp()
		{
			return "Show the trace output of this process in this session.";
		}

		public void ShowDetailedHelp( TextWriter writer )
		{
			writer.WriteLine( "Command: listen" );
			writer.WriteLine( "Usage: listen [ off ]" );
			writer.WriteLine();
			writer.WriteLine( "Description:  Show the trace output of this process in this" );
			writer.WriteLine( "session until \"listen off\" or the end of the session." );
		}

		#endregion

		/// <summary>
		/// Removes the trace listener, if one was added.
		/// </summary>
		public void Stop()
		{
			// The null check makes Stop harmless to call twice or before any listen.
			if ( m_listener != null )
			{
				Trace.Listeners.Remove( m_listener );
				m_listener = null;
			}
		}
	}
}
