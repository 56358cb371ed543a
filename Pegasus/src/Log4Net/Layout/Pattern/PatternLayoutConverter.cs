using System;
using System.IO;

using Pegasus.Log4Net.Core;
using Pegasus.Log4Net.Util;
using Pegasus.Log4Net.Layout.Pattern;
using log4net.Core;
using log4net.Util;
using log4net.Layout.Pattern;

namespace Pegasus.Log4Net.Layout.Pattern {
	/// <summary>
	/// Abstract class that provides the formatting functionality that 
	/// derived classes need.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Conversion specifiers in a conversion patterns are parsed by the
	/// PatternLayout.  Abstract class that provides the formatting functionality that 
	/// derived classes need.
	/// </para>
	/// </remarks>
	public abstract class PatternLayoutConverter : PatternConverter {

		#region Properties

		/// <summary>
		/// Flag indicating if this converter handles the logging event exception
		/// </summary>
		/// <value>
		/// <c>false</c> if this converter handles the exception.
		/// </value>
		/// <remarks>
		/// <para>
		/// Flag indicating if this converter handles exceptions.
		/// </para>
		/// <para>
		/// If this converter handles the exception then it will
		/// not be rendered at the end of the formatted output and
		/// will be ignored by the next converter in the chain.
		/// </para>
		/// </remarks>
		public virtual bool IgnoresException {
			// Defaults to true. Per the contract above, a converter that writes the event
			// exception itself sets this to false.
			get { return m_ignoresException; }
			set { m_ignoresException = value; }
		}

		/// <summary>
		/// Derived pattern converters must override this method in order to
		/// convert conversion specifiers in the correct way.
		/// </summary>
		/// <param name="writer">write the formatted event to this writer</param>
		/// <param name="loggingEvent">the event being logged</param>
		/// <remarks>
		/// <para>
		/// Derived pattern converters must override this method in order to
		/// convert conversion specifiers in the correct way.
		/// </para>
		/// </remarks>
		abstract protected void Convert(TextWriter writer, LoggingEvent loggingEvent);

		#endregion

		#region Protected Instance Methods

		/// <summary>
		/// Flag indicating if this converter handles exceptions
		/// </summary>
		/// <remarks>
		/// <para>
		/// <c>false</c> if this converter handles exceptions
		/// </para>
		/// </remarks>
		private bool m_ignoresException = true;

		/// <summary>
		/// Derived pattern converters must override this method in order to
		/// convert conversion specifiers in the correct way.
		/// </summary>
		/// <param name="state">the state to write to.</param>
		/// <remarks>
		/// <para>
		/// The state object must be a <see cref="LoggingEvent"/>. If a different
		/// state object is passed a <see cref="ArgumentException"/> is thrown.
		/// </para>
		/// </remarks>
		/// <param name="writer"></param>
		/// <exception cref="ArgumentException">The <paramref name="state"/> is not a <see cref="LoggingEvent"/>.</exception>
		protected override void Convert(TextWriter writer, object state) {
			// The 'as' cast yields null both for a null state and for any other type, so both end
			// in the ArgumentException below.
			LoggingEvent loggingEvent = state as LoggingEvent;
			if (loggingEvent != null) {
				// This dispatches to the typed overload that derived converters implement.
				Convert(writer, loggingEvent);
			} else {
				// The message names the expected type's full name so a wrong state object is easy
				// to identify.
				throw new ArgumentException("state must be of type [" + typeof(LoggingEvent).FullName + "]", "state");
			}
		}
		#endregion
	}
}
