/*
 * Compares two strings for equality ignoring case, using invariant culture rules.
 */
using System;
using System.Globalization;

namespace Pegasus.Web.Html
{
	internal class StringUtilities
	{
		public static bool EqualsIgnoreCase(string a,string b)
		{
			return(0 == String.Compare(a,b,true,CultureInfo.InvariantCulture));
		}
	}
}
