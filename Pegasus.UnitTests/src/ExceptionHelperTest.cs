/*
 * Checks that ExceptionHelper.DumpExceptionAll writes the outer and inner exceptions with
 * two-space indented Type and Message lines ending in a bare line feed, and that a
 * PegasusException counts as serializable.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests
{
    [TestClass]
    public class ExceptionHelperTest
    {
        [TestMethod]
        public void DumpWithInner()
        {
            // The format "outer {0}" with 1 gives the message outer 1.
            Exception e = new PegasusException(new ArgumentException("inner text"), "outer {0}", 1);
            string dump = ExceptionHelper.DumpExceptionAll(e);

            StringAssert.Contains(dump, "PegasusException\n  Type: Pegasus.PegasusException\n");
            StringAssert.Contains(dump, "  Message: outer 1\n");
            StringAssert.Contains(dump, "  Type: System.ArgumentException\n");
            StringAssert.Contains(dump, "inner text");
            Assert.IsTrue(ExceptionHelper.IsExceptionSerializable(e));
        }
    }
}
