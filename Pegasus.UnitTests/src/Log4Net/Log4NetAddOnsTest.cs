/*
 * Configures a private log4net repository from inline XML and logs twice under different thread
 * context values. A Trace listener captures the output to check that the TraceAppender writes only
 * the event the MdcFilter lets through.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using log4net;
using log4net.Config;
using log4net.Repository;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.Log4Net
{
    [TestClass]
    public class Log4NetAddOnsTest
    {
        /// <summary>
        /// Filters run in order, so an event the MdcFilter does not accept for user alice falls
        /// through to DenyAllFilter and is dropped.
        /// </summary>
        private const string Config =
            "<log4net>" +
            " <appender name='trace' type='Pegasus.Log4Net.Appender.TraceAppender, Pegasus.Library'>" +
            "  <layout type='log4net.Layout.PatternLayout'><conversionPattern value='[%message]%newline'/></layout>" +
            "  <filter type='Pegasus.Log4Net.Filter.MdcFilter, Pegasus.Library'><key value='user'/><stringToMatch value='alice'/></filter>" +
            "  <filter type='log4net.Filter.DenyAllFilter'/>" +
            " </appender>" +
            " <root><level value='ALL'/><appender-ref ref='trace'/></root>" +
            "</log4net>";

        [TestMethod]
        public void TraceAppenderWithMdcFilter()
        {
            // A repository with a Guid name keeps this configuration away from the default
            // repository and from other tests.
            ILoggerRepository repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Config);
            XmlConfigurator.Configure(repository, doc.DocumentElement);
            ILog log = LogManager.GetLogger(repository.Name, "AddOnsTest");

            StringWriter output = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                // The filter reads this key from the thread's context at the moment of each Info
                // call.
                ThreadContext.Properties["user"] = "alice";
                log.Info("from alice");
                ThreadContext.Properties["user"] = "bob";
                log.Info("from bob");
            }
            finally
            {
                // Clearing the property and shutting the repository down keep this test's state
                // off the thread and close the appender.
                ThreadContext.Properties.Remove("user");
                Trace.Listeners.Remove(listener);
                repository.Shutdown();
            }
            // The logger name comes before the layout output "[%message]".
            StringAssert.Contains(output.ToString(), "AddOnsTest: [from alice]");
            Assert.IsFalse(output.ToString().Contains("from bob"));
        }
    }
}
