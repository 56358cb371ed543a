using log4net.Core;
namespace Pegasus.Log4Net.Core {
	/// <summary>
	/// A strongly-typed wrapper for <see cref="ILogger"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Use this class as the base for wrapping <see cref="ILogger"/>
	/// with a strongly-typed class.
	/// </para>
	/// </remarks>
	public abstract class LoggerWrapperImpl : ILoggerWrapper {
		private readonly ILogger m_logger;

		/// <summary>
		/// Constructs a new wrapper for the specified logger.
		/// </summary>
		/// <param name="logger">The logger to wrap.</param>
		/// <remarks>
		/// <para>
		/// Constructs a new wrapper for the specified logger.
		/// </para>
		/// </remarks>
		protected LoggerWrapperImpl(ILogger logger) {
			// The logger is stored as given. The field is readonly, so the wrapper keeps this
			// logger for its whole lifetime.
			m_logger = logger;
		}
		/// <summary>
		/// Gets the implementation behind this wrapper object.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The <see cref="Logger"/> object may not be the same object as this object
		/// because of logger decorators.
		/// </para>
		/// </remarks>
		/// <value>
		/// The <see cref="Logger"/> object that this object is wrapping.
		/// </value>
		virtual public ILogger Logger {
			// Virtual so a derived wrapper can expose a different logger, such as a decorator.
			get { return m_logger; }
		}
	}
}
