#region Using Directives

using Pegasus.Log4Net.Core;
using log4net.Core;
using log4net.Filter;

#endregion

namespace Pegasus.Log4Net.Filter 
{
	/// <summary>
	/// This filter is designed to allow the filtering of logging events
	/// based on the value identified by a key in the Mapped Diagnostic
	/// Context <see cref="MDC"/>.
	/// </summary>
	/// <remarks>
	/// This filter is designed to allow the filtering of logging events
	/// based on the value identified by a key in the Mapped Diagnostic
	/// Context <see cref="MDC"/>.
	/// </remarks>
	public class MdcFilter : PropertyFilter 
	{
		/// <summary>
		/// Create a new MdcFilter
		/// </summary>
		public MdcFilter() 
		{
		}
	}
}
