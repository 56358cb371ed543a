using System;

using Pegasus.Log4Net.Core;
using log4net.Core;

namespace Pegasus.Log4Net.Util
{
	/// <summary>
	/// A SecurityContext used when no other context is provided
	/// </summary>
	/// <remarks>
	/// <para>
	/// A SecurityContext used when no other context is provided.
	/// Its <see cref="Impersonate"/> method does nothing.
	/// </para>
	/// </remarks>
	public sealed class NullSecurityContext : SecurityContext
	{
		#region Private Constructors

		/// <summary>
		/// Private constructor for singleton pattern
		/// </summary>
		private NullSecurityContext()
		{
		}

		#endregion Private Constructors

		#region Public Static Fields

		/// <summary>
		/// The singleton instance of the NullSecurityContext.
		/// </summary>
		public static readonly NullSecurityContext Instance = new NullSecurityContext();

		#endregion Public Static Fields

		#region Implementation of SecurityContext

		/// <summary>
		/// Impersonate this security context
		/// </summary>
		/// <returns>null</returns>
		/// <remarks>
		/// <para>
		/// Impersonate this security context
		/// </para>
		/// </remarks>
		override public IDisposable Impersonate(object state)
		{
			// No impersonation happens, so null is returned in place of a token to undo. A C#
			// using block accepts null, so callers can wrap this call the same way as for any
			// other context.
			return null;
		}

		#endregion Implementation of SecurityContext
	}
}
