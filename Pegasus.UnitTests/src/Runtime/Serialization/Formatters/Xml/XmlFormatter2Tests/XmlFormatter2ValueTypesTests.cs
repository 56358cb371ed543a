/*
 * Round-trip tests for value types through XmlFormatter2Helper.SerializeDeserialize, which returns
 * the read-back copy as object. Each test unboxes that copy and compares it with the input.
 * TimeSpan and DateTime are swept across their range in 100 evenly spaced steps, and Guid uses 100
 * random values. Two structs check a field-by-field round trip and an expected
 * SerializationException.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Runtime.Serialization.Formatters.Xml;
using System.Xml;
using System.Runtime.Serialization;
using Pegasus.Runtime.Serialization;

namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    /// <summary>
    /// Summary description for XmlFormatterValueTypesTests
    /// </summary>
    [TestClass]
    public class XmlFormatter2ValueTypesTests
    {

        #region "Standard VS Test code"
        public XmlFormatter2ValueTypesTests()
        {
        }

        /// <summary>
        /// Backing field for TestContext, which the test framework assigns before each test runs.
        /// </summary>
        private TestContext m_testContextInstance;

        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return m_testContextInstance;
            }
            set
            {
                m_testContextInstance = value;
            }
        }
        #endregion


        [TestMethod()]
        public void SerializeTimeSpanTest()
        {
            long step = TimeSpan.MaxValue.Ticks / 101 * 2;
            TimeSpan tsMin = TimeSpan.MinValue;
            for (long i = 0; i < 100; i++)
            {
                Assert.AreEqual((TimeSpan)XmlFormatter2Helper.SerializeDeserialize(tsMin), tsMin, "TimeSpan {0} did not serialize correctly", tsMin);
                tsMin = new TimeSpan(tsMin.Ticks + step);
            }
        }

        [TestMethod()]
        public void SerializeDateTimeTest()
        {
            // The full DateTime range divided by 100 gives the step, rounded down by integer
            // division. So MinValue plus 100 steps never passes MaxValue, and the last `+=` cannot
            // throw ArgumentOutOfRangeException.
            TimeSpan ts = DateTime.MaxValue - DateTime.MinValue;
            ts = new TimeSpan(ts.Ticks / 100);
            DateTime min = DateTime.MinValue;
            for (long i = 0; i < 100; i++)
            {
                // DateTime equality compares ticks and ignores Kind, so this assert does not check
                // that Kind survives the round trip.
                Assert.AreEqual((DateTime)XmlFormatter2Helper.SerializeDeserialize(min), min, "DateTime {0} did not serialize correctly", min);
                min += ts;
            }
        }

        [TestMethod()]
        public void SerializeGuidTest()
        {
            // Test Values
            for (long i = 0; i < 100; i++)
            {
                // Each value is random, so a failure may not repeat on the next run. The assert
                // message includes the failing id.
                Guid id = Guid.NewGuid();
                Assert.AreEqual((Guid)XmlFormatter2Helper.SerializeDeserialize(id), id, "Guid {0} did not serialize correctly", id);
            }
        }

        /// <summary>
        ///Testing serialization of a serializable struct
        ///</summary>
        [TestMethod()]
        public void SerializeStructTest1()
        {
            SerializationStruct structin = new SerializationStruct();
            structin.Name = XmlFormatter2Helper.StringTestValue;
            structin.Description = XmlFormatter2Helper.StringTestValue;
            structin.Count = XmlFormatter2Helper.IntTestValue;

            // The cast unboxes the returned copy. Each field is then checked separately against
            // the values set above.
            SerializationStruct structout = (SerializationStruct)XmlFormatter2Helper.SerializeDeserialize(structin);
            Assert.AreEqual(structout.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right");
            Assert.AreEqual(structout.Description, XmlFormatter2Helper.StringTestValue, "Description value is not right");
            Assert.AreEqual(structout.Count, XmlFormatter2Helper.IntTestValue, "Count value is not right");
        }

        /// <summary>
        ///Testing serialization of a struct with no surrogate
        ///</summary>
        [TestMethod()]
        [ExpectedException(typeof(SerializationException), "Expected SerializeException")]
        public void SerializeStructTest2()
        {
            // ExpectedException makes this test pass only when the round trip throws
            // SerializationException. A normal return, or any other exception, fails it.
            NonserializationStruct structin = new NonserializationStruct();
            structin.Name = XmlFormatter2Helper.StringTestValue;
            structin.Description = XmlFormatter2Helper.StringTestValue;
            structin.Count = XmlFormatter2Helper.IntTestValue;

            // For the test to pass, the exception must be thrown before this assignment completes.
            NonserializationStruct structout = (NonserializationStruct)XmlFormatter2Helper.SerializeDeserialize(structin);
        }
    }
}
