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
            StringWriter text = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(text);
            Debug.Listeners.Add(listener);
            try
            {
                DebugCode.WriteLine("debug code {0}", 42);
                DebugCode.Exception(new InvalidOperationException("dumped"), "while {0}", "testing");
            }
            finally
            {
                Debug.Listeners.Remove(listener);
            }
            StringAssert.Contains(text.ToString(), "debug code 42" + Environment.NewLine);
            StringAssert.Contains(text.ToString(), "while testing");
            StringAssert.Contains(text.ToString(), "at " + typeof(DebugCodeTest).FullName + ".WriteLineReachesListener()");
            StringAssert.Contains(text.ToString(), "Type: System.InvalidOperationException");
        }
    }
}
