/*
 * Routes Debug output into a string through a trace listener. It checks that DebugCode formats its
 * message, and that its exception dump carries the message, the exception type and the calling
 * method's stack frame.
 */
using System;
using System.Diagnostics;
using System.IO;
using Pegasus.Diagnostics;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.Diagnostics
{
    [TestClass]
    public class DebugCodeTest
    {
        [TestMethod]
        public void WriteLineReachesListener()
        {
            StringWriter output = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(output);
            Debug.Listeners.Add(listener);
            try
            {
                DebugCode.WriteLine("debug code {0}", 42);
                DebugCode.Exception(new InvalidOperationException("dumped"), "while {0}", "testing");
            }
            finally
            {
                // Removed in finally so the listener never outlives this test in the shared
                // Debug.Listeners.
                Debug.Listeners.Remove(listener);
            }
            StringAssert.Contains(output.ToString(), "debug code 42" + Environment.NewLine);
            StringAssert.Contains(output.ToString(), "while testing");
            // Finding this test method's frame shows the dump includes the call stack of whoever
            // called DebugCode.Exception.
            StringAssert.Contains(output.ToString(), "at " + typeof(DebugCodeTest).FullName + ".WriteLineReachesListener()");
            StringAssert.Contains(output.ToString(), "Type: System.InvalidOperationException");
        }
    }
}
