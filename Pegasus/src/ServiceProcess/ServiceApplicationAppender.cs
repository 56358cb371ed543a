using log4net.Appender;
using log4net.Core;
using log4net.Layout;

namespace Pegasus.ServiceProcess
{
    /// <summary>
    /// Log4Net appender writing the rendered events into the service application window.
    /// </summary>
    internal class ServiceApplicationAppender : AppenderSkeleton
    {
        private FormServiceApplication m_appForm;

        /// <summary>
        /// Initializes an appender for the window, with a layout giving time, thread, level and logger.
        /// </summary>
        /// <param name="appForm">The window that shows the events.</param>
        public ServiceApplicationAppender(FormServiceApplication appForm)
        {
            m_appForm = appForm;
            Name = "ServiceApplicationAppender";
            Layout = new PatternLayout("%date{HH:mm:ss,fff} [%thread] %-5level %logger - %message%newline");
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            m_appForm.WriteText(RenderLoggingEvent(loggingEvent));
        }

        protected override bool RequiresLayout
        {
            get { return true; }
        }
    }
}
