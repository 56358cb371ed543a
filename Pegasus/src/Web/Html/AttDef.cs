using System;

namespace Pegasus.Web.Html
{
	/// <summary>
	/// Attribute definition of a DTD, as the HTML reader's attributes refer to it.
	/// </summary>
	internal class AttDef
	{
		/// <summary>
		/// The attribute's default value, used when the markup gives none.
		/// </summary>
		public string Default;
	}
}
