/*
 * Implements the telnet "version" command, which writes the full names of the executing assembly,
 * the entry assembly if there is one, and every assembly loaded in the current application domain.
 */
using System;
using System.IO;
using System.Reflection;

namespace Pegasus.Diagnostics.Telnet
{
	public class CommandVersion : ITelnetCommand
	{
		public CommandVersion()
		{
		}

		#region ITelnetCommand Members

		public string Command
		{
			get { return "version"; }
		}

		public string[] CommandShortCuts
		{
			// Null means the command has no shortcut names.
			get { return null; }
		}

		/// <summary>
		/// The arguments are ignored, so any extra words after "version" change nothing.
		/// </summary>
		public void ExecCommand(TextWriter writer, string[] args)
		{
			Assembly assembly;

			assembly = Assembly.GetExecutingAssembly();
			if (assembly != null)
			{
				writer.WriteLine("Execution Assembly");
				writer.WriteLine("  {0}", assembly.FullName);
				writer.WriteLine();
			}

			// GetEntryAssembly can return null, for example when called from unmanaged code, so
			// this section is skipped then.
			assembly = Assembly.GetEntryAssembly();
			if (assembly != null)
			{
				writer.WriteLine("Entry Assembly");
				writer.WriteLine("  {0}", assembly.FullName);
				writer.WriteLine();
			}

			writer.WriteLine("Support Assemblies");
			// This list also repeats the executing and entry assemblies, because they are loaded
			// in the same domain.
			Assembly[] assemList = AppDomain.CurrentDomain.GetAssemblies();
			if (assemList.Length > 0)
			{
				foreach (Assembly item in assemList)
				{
					writer.WriteLine("  {0}", item.FullName);
				}
			}
			else
			{
				writer.WriteLine("  No support assemblies loaded");
			}
		}

		public string GetHelp()
		{
			return "Show the assembly version inforamtion";
		}

		public void ShowDetailedHelp(TextWriter writer)
		{
			writer.WriteLine("Command: version");
			writer.WriteLine("Usage: version");
			writer.WriteLine();
			writer.WriteLine("Description:  Show the assembly version inforamtion");
		}

		#endregion
	}
}
