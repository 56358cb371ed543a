/*
 * Shows a Shown with Count 5 and a null Name through ToString, and expects each field followed by
 * a new line and a comma, with nothing after the colon for null.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Reflection;

namespace Pegasus.UnitTests.Reflection
{
    [TestClass]
    public class DisplayableObjectTest
    {
        public class Shown : DisplayableObject
        {
            public int Count = 5;
            public string Name;
        }

        /// <summary>
        /// Each public field is shown as name:value.
        /// </summary>
        [TestMethod]
        public void ToStringTest()
        {
            string text = new Shown().ToString();

            StringAssert.Contains(text, "Count:5" + Environment.NewLine + ",");
            StringAssert.Contains(text, "Name:" + Environment.NewLine + ",");
        }
    }
}
