using Pegasus.Log4Net.Core;
using Pegasus.Log4Net.Util;
using log4net.Core;
using log4net.Filter;

namespace Pegasus.Log4Net.Filter {
	/// <summary>
	/// Subclass this type to implement customer filters.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Users should extend this class to implement customized logging 
	/// event filtering. Note that <see cref="Logger"/> and <see cref="Appender.AppenderSkeleton"/>,
	/// the parent class of all standard
	/// appenders, have built-in filtering rules. It is suggested that you
	/// first use and understand the built-in rules before rushing to write
	/// your own custom filters.
	/// </para>
	/// <para>
	/// This abstract class assumes and also imposes that filters be
	/// organized in a linear chain. The <see cref="Decide"/>
	/// method of each filter is called sequentially, in the order of their
	/// addition to the chain.
	/// </para>
	/// <para>
	/// The <see cref="Decide"/> method must return one
	/// of the integer constants <see cref="FilterDecision.Deny"/>, <see cref="FilterDecision.Neutral"/> or <see cref="FilterDecision.Accept"/>.
	/// </para>
	/// <para>
	/// If the value <see cref="FilterDecision.Deny"/> is returned, then
	/// the log event is dropped immediately without consulting with
	/// the remaining filters. 
	/// </para> 
	/// <para>
	/// If the value <see cref="FilterDecision.Neutral"/> is returned, then the next filter
	/// in the chain is consulted. If there are no more filters in the
	/// chain, then the log event is logged. Thus, in the presence of no
	/// filters, the default behavior is to log all logging events.
	/// </para> 
	/// <para>
	/// If the value <see cref="FilterDecision.Accept"/> is returned, then the log
	/// event is logged immediately without consulting with the remaining
	/// filters.
	/// </para>
	/// <para>
	/// The philosophy of log4net filters is largely inspired from the
	/// Linux ipchains.
	/// </para>
	/// </remarks>
	public abstract class FilterSkeleton : IFilter, IOptionHandler {
		#region Implementation of IFilter

		/// <summary>
		/// Decide what to do with the logging event.
		/// </summary>
		/// <param name="loggingEvent">The <see cref="LoggingEvent"/> to filter.</param>
		/// <returns>The decision on how to process the logging event.</returns>
		/// <remarks>
		/// <para>
		/// If the decision is <see cref="FilterDecision.Deny"/>, then the event will be
		/// dropped. If the decision is <see cref="FilterDecision.Neutral"/>, then the next
		/// filter, if any, will be invoked. If the decision is <see cref="FilterDecision.Accept"/> then
		/// the event will be logged without consulting with other filters in
		/// the chain.
		/// </para> 
		/// </remarks>
		abstract public FilterDecision Decide(LoggingEvent loggingEvent);

		/// <summary>
		/// Initialize the filter with the options set.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This is a base implementation that does nothing.
		/// </para>
		/// <para>
		/// Most filters do not need to override this default implementation.
		/// </para>
		/// </remarks>
		virtual public void ActivateOptions() {
		}
		/// <summary>
		/// Property to get and set the next filter
		/// </summary>
		/// <value>
		/// The next filter in the chain
		/// </value>
		/// <remarks>
		/// <para>
		/// Filters are typically composed into chains. This property allows the next filter in
		/// the chain to be accessed.
		/// </para>
		/// </remarks>
		public IFilter Next {
			// This is null when no filter has been linked after this one.
			get { return m_next; }
			// The setter accepts any IFilter, or null. The chain order is whatever callers link
			// here.
			set { m_next = value; }
		}
		#endregion

		#region Private Instance Fields
		
		/// <summary>
		/// Starts as null; only the Next setter changes it.
		/// </summary>
		private IFilter m_next;

		#endregion
	}
}
