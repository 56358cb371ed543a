/*
 * Sends each log4net event, rendered through its layout, to System.Diagnostics.Trace with the
 * logger name as the category, and by default flushes Trace after every write.
 */
using System;
using Pegasus.Log4Net.Core;
using Pegasus.Log4Net.Layout;
using log4net.Core;
using log4net.Layout;
using log4net.Appender;

namespace Pegasus.Log4Net.Appender
{
    /// <summary>
    /// Appender that uses the Trace class (System.Diagnostics) to log to the Trace.
    /// </summary>
    public class TraceAppender : AppenderSkeleton
    {
        private bool m_immediateFlush = true;

        public TraceAppender() {}

        [Obsolete("Instead use the default constructor and set the Layout property")]
        public TraceAppender(ILayout layout)
        {
            Layout = layout;
        }

        public bool ImmediateFlush
        {
            get { return m_immediateFlush; }
            set { m_immediateFlush = value; }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            System.Diagnostics.Trace.Write(RenderLoggingEvent(loggingEvent), loggingEvent.LoggerName);

            // ImmediateFlush defaults to true; setting it to false skips this flush, leaving
            // buffered listener output until Trace is flushed elsewhere.
            if (m_immediateFlush)
            {
                System.Diagnostics.Trace.Flush();
            }
        }

        /// <summary>
        /// Tells the AppenderSkeleton base that a Layout must be configured, since
        /// RenderLoggingEvent depends on it.
        /// </summary>
        protected override bool RequiresLayout => true;
    }
}
