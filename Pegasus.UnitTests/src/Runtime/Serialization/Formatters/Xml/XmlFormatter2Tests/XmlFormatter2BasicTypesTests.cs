/*
 * Sends each built-in value type, and strings, through XmlFormatter2Helper.SerializeDeserialize,
 * casts the returned object back to the input's type and asserts that it equals the input. Most
 * numeric tests walk 100 values upward from the type's MinValue by a fixed step, chosen so that
 * the sweep covers most of the range while the last increment still stays in range. The char and
 * string tests instead pick values that stress reserved XML characters, whitespace and non-ASCII
 * letters. The tests share no state, since each one builds its own inputs, so they can run in any
 * order.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Runtime.Serialization.Formatters.Xml;
using System.Xml;
using Pegasus.Runtime.Serialization;

namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    /// <summary>
    /// Summary description for XmlFormatterBasicTypesTests
    /// </summary>
    [TestClass]
    public class XmlFormatter2BasicTypesTests
    {
        #region "Standard VS Test code"
        public XmlFormatter2BasicTypesTests()
        {
        }

        /// <summary>
        /// Backing field for TestContext, which the test framework assigns; no test in this class
        /// reads it.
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

        /// <summary>
        /// Both values are checked, so a round trip that always returned false, the default for
        /// bool, would fail the first assertion.
        /// </summary>
        [TestMethod]
        public void SerializeBoolTest()
        {
            // Test true/false
            Assert.IsTrue((bool)XmlFormatter2Helper.SerializeDeserialize(true), "Boolean true did not serialize correctly");
            Assert.IsFalse((bool)XmlFormatter2Helper.SerializeDeserialize(false), "Boolean false did not serialize correctly");
        }

        [TestMethod()]
        public void SerializeCharTest()
        {
            // Test unicode strings
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('A'), 'A', "Char A did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('Z'), 'Z', "Char Z did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('a'), 'a', "Char 1 did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('z'), 'z', "Char z did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('1'), '1', "Char 1 did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('0'), '0', "Char 0 did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('!'), '!', "Char ! did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('^'), '^', "Char ^ did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('*'), '*', "Char * did not serialize correctly");
            // The characters <, > and & are reserved in XML and must be escaped and then restored.
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('<'), '<', "Char < did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('>'), '>', "Char > did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('&'), '&', "Char & did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize(';'), ';', "Char ; did not serialize correctly");
            // Space, newline and tab check that whitespace-only text is kept and not trimmed or
            // normalized.
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize(' '), ' ', "Char Space did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('\n'), '\n', "Char CR did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('\t'), '\t', "Char Tab did not serialize correctly");
            // Non-ASCII letters check that the encoding keeps characters outside the single-byte
            // range.
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('α'), 'α', "Char α did not serialize correctly");
            Assert.AreEqual((char)XmlFormatter2Helper.SerializeDeserialize('Ω'), 'Ω', "Char Ω did not serialize correctly");
        }

        [TestMethod()]
        public void SerializeSByteTest()
        {
            // Test Values
            sbyte step = 2;
            // Starting at -128 with step 2, the asserted values are -128, -126, and so on up to
            // -128 + 2*99 = 70; the unasserted last increment reaches 72. The += on sbyte narrows
            // the int result back to sbyte.
            sbyte val = sbyte.MinValue;
            for (int i = 0; i < 100; i++)
            {
                Assert.AreEqual((sbyte)XmlFormatter2Helper.SerializeDeserialize(val), val, "SByte {0} did not serialize correctly", val);
                val += step;
            }
        }

        [TestMethod()]
        public void SerializeByteTest()
        {
            // Test Values
            byte step = 2;
            // Asserted values are the even numbers 0 to 198, and the final increment gives 200,
            // still below 255.
            byte val = byte.MinValue;
            for (int i = 0; i < 100; i++)
            {
                Assert.AreEqual((byte)XmlFormatter2Helper.SerializeDeserialize(val), val, "Byte {0} did not serialize correctly", val);
                val += step;
            }
        }

        [TestMethod()]
        public void SerializeShortTest()
        {
            // Test Values
            short step = 655;
            // From -32768 with step 655, the last asserted value is -32768 + 99*655 = 32077, and
            // the final increment gives 32732, under short.MaxValue of 32767.
            short val = short.MinValue;
            for (int i = 0; i < 100; i++)
            {
                Assert.AreEqual((short)XmlFormatter2Helper.SerializeDeserialize(val), val, "Short {0} did not serialize correctly", val);
                val += step;
            }
        }

        [TestMethod()]
        public void SerializeUShortTest()
        {
            // Test Values
            ushort step = 655;
            // Asserted values run from 0 to 99*655 = 64845, and the final increment gives 65500,
            // under 65535.
            ushort val = ushort.MinValue;
            for (int i = 0; i < 100; i++)
            {
                Assert.AreEqual((ushort)XmlFormatter2Helper.SerializeDeserialize(val), val, "UShort {0} did not serialize correctly", val);
                val += step;
            }
        }

        [TestMethod()]
        public void SerializeIntTest()
        {
            // Test Values
            int step = 42949672;
            // The step is 2^32 / 100 truncated (4294967296 / 100 = 42949672.96). The last asserted
            // value is -2147483648 + 99*42949672 = 2104533880, and the final increment gives
            // 2147483552, just under int.MaxValue.
            int val = int.MinValue;
            for (int i = 0; i < 100; i++)
            {
                Assert.AreEqual((int)XmlFormatter2Helper.SerializeDeserialize(val), val, "Int {0} did not serialize correctly", val);
                val += step;
            }
        }

        [TestMethod()]
        public void SerializeUIntTest()
        {
            // Test Values
            uint step = 42949672;
            // Asserted values run from 0 to 99*42949672 = 4252017528, and the final increment
            // gives 4294967200, 95 below uint.MaxValue.
            uint val = uint.MinValue;
            for (int i = 0; i < 100; i++)
            {
                Assert.AreEqual((uint)XmlFormatter2Helper.SerializeDeserialize(val), val, "UInt {0} did not serialize correctly", val);
                val += step;
            }
        }

        [TestMethod()]
        public void SerializeLongTest()
        {
            // Test Values
            long step = 42949672;
            // With the same step as the int test, every asserted value lies within 4252017528
            // above long.MinValue, so all of them are large negative numbers.
            long val = long.MinValue;
            for (long i = 0; i < 100; i++)
            {
                Assert.AreEqual((long)XmlFormatter2Helper.SerializeDeserialize(val), val, "Long {0} did not serialize correctly", val);
                val += step;
            }
        }

        [TestMethod()]
        public void SerializeULongTest()
        {
            // Test Values
            ulong step = 184467440737095516;
            // The step is 2^64 / 100 truncated. The last asserted value is 18262276632972456084,
            // and the final increment gives 18446744073709551600, 15 below ulong.MaxValue.
            ulong val = ulong.MinValue;
            for (long i = 0; i < 100; i++)
            {
                Assert.AreEqual((ulong)XmlFormatter2Helper.SerializeDeserialize(val), val, "ULong {0} did not serialize correctly", val);
                val += step;
            }
        }

        [TestMethod()]
        public void SerializeFloatTest()
        {
            // Test Values
            float step = 6.805647E+36f;
            // The step is about 2 * float.MaxValue / 100, so the sweep runs from about -3.40E+38
            // up to about +3.33E+38. AreEqual without a delta compares exactly, so each value must
            // come back bit for bit, not just close.
            float val = float.MinValue;
            for (long i = 0; i < 100; i++)
            {
                Assert.AreEqual((float)XmlFormatter2Helper.SerializeDeserialize(val), val, "Float {0} did not serialize correctly", val);
                val += step;
            }
        }

        [TestMethod()]
        public void SerializeDoubleTest()
        {
            // Test Values
            double step = 3.5953862697246313E+306;
            // The step is 2 * double.MaxValue / 100, so as with float the sweep crosses from near
            // double.MinValue to near double.MaxValue, and every value must come back exactly.
            double val = double.MinValue;
            for (long i = 0; i < 100; i++)
            {
                Assert.AreEqual((double)XmlFormatter2Helper.SerializeDeserialize(val), val, "Double {0} did not serialize correctly", val);
                val += step;
            }
        }

        [TestMethod()]
        public void SerializeDecimalTest()
        {
            // Test Values
            decimal step = decimal.MaxValue / 101 * 2;
            // Dividing by 101 before multiplying keeps the intermediate value in range. The last
            // asserted value is about MinValue + 198/101 of MaxValue, or about 0.96 * MaxValue.
            // The final increment lands near 0.98 * MaxValue, so decimal addition, which throws
            // OverflowException on overflow, never throws here.
            decimal val = decimal.MinValue;
            for (long i = 0; i < 100; i++)
            {
                Assert.AreEqual((decimal)XmlFormatter2Helper.SerializeDeserialize(val), val, "Decimal {0} did not serialize correctly", val);
                val += step;
            }
        }

        [TestMethod()]
        public void SerializeStringTest()
        {
            // Test unicode strings
            string testString;
            // Each pass shifts every base character by i, from 0 to 9, so ten different letters
            // are tested in each script.
            for (int i = 0; i < 10; i++)
            {
                // This first pair is Latin, the second pair is Greek capital and small alpha, and
                // the last pair is Cyrillic code points; each pair gives one upper and one lower
                // base.
                const char unicodeA = 'A';
                const char unicodea = 'a';
                const char unicodeGreekA = 'Α';
                const char unicodeGreeka = 'α';
                const char unicodeCyrillicA = '\u0401';
                const char unicodeCyrillica = '\u0431';

                // The char and int add as int and are cast back to char. For i = 9, 'A' becomes
                // 'J' and 'a' becomes 'j', and the Greek and Cyrillic bases move nine code points
                // along.
                char charA = (char)(i + unicodeA);
                char charB = (char)(i + unicodea);
                char charC = (char)(i + unicodeGreekA);
                char charD = (char)(i + unicodeGreeka);
                char charE = (char)(i + unicodeCyrillicA);
                char charF = (char)(i + unicodeCyrillica);

                // This mixes Latin, Greek and Cyrillic characters into one ordinary sentence.
                testString = "This is a string with unicode chars in it. " +
                    "" + charA + charB + charC + charD + charE + charF;

                // Test unicode strings
                Assert.AreEqual((string)XmlFormatter2Helper.SerializeDeserialize(testString), testString,
                    "String \"{0}\"did not serialize correctly", testString);

                // Leading and trailing runs of spaces must survive without being trimmed.
                testString = "          " + charA + charB + charC + charD + charE + charF + "          ";
                // Ten spaces on each side means trimming on either end, or collapsing the run,
                // changes the result and fails the comparison.
                Assert.AreEqual((string)XmlFormatter2Helper.SerializeDeserialize(testString), testString,
                    "String \"{0}\"did not serialize correctly", testString);

                // The CR/LF pairs, tabs and reserved XML characters at both ends check escaping
                // and line-ending handling.
                testString = "\t\t\r\n\r\n&&&<<<" + charA + charB + charC + charD + charE + charF + ">>>&&&\t\t\r\n\r\n";
                // The same reserved characters sit on both sides of the letters, so a mismatch in
                // escaping on one side only would also be caught.
                Assert.AreEqual((string)XmlFormatter2Helper.SerializeDeserialize(testString), testString,
                    "String \"{0}\"did not serialize correctly", testString);
            }

            // Strings made only of white space come back exactly, not empty.
            foreach (string whiteSpace in new string[] { " ", "\t", "\r\n", "  " })
            {
                // The two-space entry differs from the single space, so collapsing a run of spaces
                // into one also fails the comparison. Each assertion passes only if the string
                // comes back exactly as given.
                Assert.AreEqual(whiteSpace, (string)XmlFormatter2Helper.SerializeDeserialize(whiteSpace));
            }
        }
    }
}
