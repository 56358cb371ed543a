/*
 * Finds the .NET Framework's install folder and its configuration folder. Each is worked out on
 * first read and cached in a static field, with no locking, so two threads reading at first may
 * each compute the same path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Pegasus
{
	public class EnvironmentEx
	{
		private static string m_dotNetSystemDirectory;
		private static string m_dotNetConfigDirectory;

		public static string DotNetSystemDirectory
		{
			get 
			{
				if ( m_dotNetSystemDirectory == null )
				{
					m_dotNetSystemDirectory = GetDotNetSystemDirectory();
				}

				return m_dotNetSystemDirectory;
			}
		}

		public static string DotNetConfigurationDirectory
		{
			get 
			{
				if ( m_dotNetConfigDirectory == null )
				{
					// The folder of machine.config: "...\Framework\v4.0.30319\Config" on Windows,
					// "/etc/mono/4.5" under Mono.
					m_dotNetConfigDirectory = Path.GetDirectoryName( RuntimeEnvironment.SystemConfigurationFile );
				}

				return m_dotNetConfigDirectory;
			}
		}

		private static string GetDotNetSystemDirectory()
		{
			// SystemDirectory "C:\Windows\system32" with version 4.0.30319 gives
			// "...system32\..\Microsoft.NET\Framework\v4.0.30319", which GetFullPath turns into
			// "C:\Windows\Microsoft.NET\Framework\v4.0.30319". The revision part of the version is
			// not used.
			string path = string.Format(
				"{0}\\..\\Microsoft.NET\\Framework\\v{1}.{2}.{3}",
				Environment.SystemDirectory,
				Environment.Version.Major, Environment.Version.Minor, Environment.Version.Build 
				);
			path = Path.GetFullPath( path );

			return path;
		}
	}
}
