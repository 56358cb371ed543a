using System;

namespace Pegasus.DirectoryServices
{
	public class Username
	{
		private string m_domain = string.Empty;
		private string m_user = string.Empty;

		public Username( string username )
		{
			m_domain = GetDomain( username );
			m_user = GetUsername( username );
		}


		public string Domain
		{
			get { return m_domain; }
		}

		public string User
		{
			get { return m_user; }
		}

		public override string ToString()
		{
			// The backslash is always written, so a name without a domain prints as "\bob".
			return string.Format( "{0}\\{1}", m_domain, m_user );
		}

		public static string GetUsername( string username )
		{
			// Only the first backslash splits: "A\b\c" gives the user "b\c" and the domain "A".
			int i = username.IndexOf( @"\" );
			if ( i > -1 )
			{
				return username.Substring( i + 1 );
			}
			else
			{
				return username;
			}
		}

		public static string GetDomain( string username )
		{
			int i = username.IndexOf( @"\" );
			if ( i > -1 )
			{
				return username.Substring( 0, i );
			}
			else
			{
				return string.Empty;
			}
		}
	}
}
