/*
 * Checks TraceSwitchEx. Switches allocated by dotted name share one registry, and setting a level
 * on a name also sets it on the names below it. TraceInstance passes a message only at or above
 * the switch level, and only for the switch's instance name.
 */
using System;
using System.Diagnostics;
using Pegasus.Diagnostics;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.Diagnostics
{
    [TestClass]
    public class TraceSwitchExTest
    {
        [TestMethod]
        public void SetHierarchy()
        {
            TraceSwitchEx net = TraceSwitchEx.AllocateTraceSwitch("HierTest.Net", "net");
            TraceSwitchEx.AllocateTraceSwitch("HierTest.Net.Tcp", "tcp");
            TraceSwitchEx ui = TraceSwitchEx.AllocateTraceSwitch("HierTest.Ui", "ui");

            // The call returns 2, for HierTest.Net and HierTest.Net.Tcp; HierTest.Ui lies outside
            // that name and stays Off.
            Assert.AreEqual(2, TraceSwitchEx.SetTraceSwitchHierarchy("HierTest.Net", TraceSwitchEx.GetLevel("WARN")));
            Assert.AreEqual(TraceLevel.Warning, TraceSwitchEx.GetTraceSwitch("HierTest.Net.Tcp").Level);
            // Allocating a name that already exists returns the registered switch.
            Assert.AreSame(net, TraceSwitchEx.AllocateTraceSwitch("HierTest.Net", "again"));
            Assert.AreEqual(TraceLevel.Warning, net.Level);
            Assert.AreEqual(TraceLevel.Off, ui.Level);
        }

        [TestMethod]
        public void TraceInstancePassesLevelsAtOrAbove()
        {
            TraceSwitchEx ts = TraceSwitchEx.AllocateTraceSwitch("InstanceTest", "instance");
            ts.Level = TraceLevel.Info;
            ts.InstanceName = "one";
            // With Level at Info, Error and Info pass but Verbose, ranked above Info, does not.
            Assert.IsTrue(ts.TraceInstance(TraceLevel.Error, "one"));
            Assert.IsTrue(ts.TraceInstance(TraceLevel.Info, "one"));
            Assert.IsFalse(ts.TraceInstance(TraceLevel.Verbose, "one"));
            Assert.IsFalse(ts.TraceInstance(TraceLevel.Error, "two"));
        }
    }
}
