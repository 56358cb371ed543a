using System;
using System.IO;

namespace Pegasus.Diagnostics.Telnet
{
	/// <summary>
	/// A command of the telnet console, looked up by its name or one of its shortcuts.
	/// </summary>
	public interface ITelnetCommand
	{
		/// <summary>
		/// Gets the name typed to run the command.
		/// </summary>
		string Command { get; }

		/// <summary>
		/// Gets the other names of the command, or null when it has none.
		/// </summary>
		string[] CommandShortCuts { get; }

		/// <summary>
		/// Runs the command with the words that followed its name.
		/// </summary>
		/// <param name="writer">The session's output.</param>
		/// <param name="args">The arguments, never null.</param>
		void ExecCommand( TextWriter writer, string[] args );

		/// <summary>
		/// Gets the one line description shown by the help list.
		/// </summary>
		string GetHelp();

		/// <summary>
		/// Writes the usage and description shown by "help command".
		/// </summary>
		void ShowDetailedHelp( TextWriter writer );
	}
}
