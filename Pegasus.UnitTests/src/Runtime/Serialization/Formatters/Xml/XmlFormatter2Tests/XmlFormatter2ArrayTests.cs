/*
 * Round-trips arrays through XmlFormatter2Helper.SerializeDeserialize and compares each element
 * with the original. The tests cover a byte array, an int array spanning most of the int range, an
 * array of SerializationRoot objects with string members, and two-dimensional arrays, one held
 * inside a Tuple and one holding a singleton. MSTest sets the TestContext property before each
 * test, and the value is kept in m_testContextInstance.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;


namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    #region XmlFormatter Array Tests

    [TestClass]
    public class XmlFormatter2ArrayTests
    {
        #region Constructor
        public XmlFormatter2ArrayTests() {}
        #endregion

        /// <summary> Gets or sets the test context which provides information about and functionality for the current test run. </summary>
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

        #region Tests
        [TestMethod]
        public void SerializeArrayByteTest()
        {
            // Steps of 2 give 0, 2, …, 198 over the 100 elements; the last increment reaches 200,
            // so the byte never wraps.
            const byte step = 2;
            byte val = 0;
            byte[] array = new byte[100] ;
            for ( long i = 0; i < 100; i++)
            {
                array[i] = val;
                val += step;
            }

            byte[] deserializedArray = (byte[]) XmlFormatter2Helper.SerializeDeserialize( array );
            // With lengths checked equal first, the loop below, bounded by the copy's length,
            // never indexes past the original.
            Assert.AreEqual( deserializedArray.Length, array.Length, "Array length is not correct" );
            long length = deserializedArray.Length;
            for ( long i = 0; i < length; i++)
            {
                Assert.AreEqual( array[i], deserializedArray[i], "Array values {0} {1} did not serialize correctly", array[i], deserializedArray[i] );
            }
        }

        [TestMethod]
        public void SerializeArrayIntTest()
        {
            // Starting from Int32.MinValue, 100 steps of this size span most of the int range
            // without overflow. Element 99 is -2147483648 + 99 × 42949672 = 2104533880, and the
            // unused 100th increment reaches 2147483552.
            const int step = 42949672;
            int val = Int32.MinValue;

            int[] array = new int[100] ;
            for ( long i = 0; i < 100; i++)
            {
                array[i] = val;
                val += step;
            }

            int[] deserializedArray = (int[]) XmlFormatter2Helper.SerializeDeserialize( array );
            Assert.AreEqual( deserializedArray.Length, array.Length, "Array length is not correct" );
            long length = deserializedArray.Length;
            for ( long i = 0; i < length; i++)
            {
                Assert.AreEqual( array[i], deserializedArray[i], "Array values {0} {1} did not serialize correctly", array[i], deserializedArray[i] );
            }
        }

        [TestMethod]
        public void SerializeArrayObjectTest()
        {
            // There is one element per TestLoops, each with Name and Description set to
            // StringTestValue plus its index, so a shifted or duplicated element fails the
            // comparison.
            SerializationRoot[] objectArray = new SerializationRoot[XmlFormatter2Helper.TestLoops];
            for ( long i = 0; i < XmlFormatter2Helper.TestLoops; i++)
            {
                string idx = i.ToString();
                SerializationRoot rootObj = new SerializationRoot();
                // The angle brackets check that markup-significant characters are escaped, and the
                // Greek letters check non-ASCII round-tripping.
                rootObj.Name = XmlFormatter2Helper.StringTestValue+idx;
                rootObj.Description = XmlFormatter2Helper.StringTestValue+idx;
                objectArray[i] = rootObj;
            }

            SerializationRoot[] deserializedArray = (SerializationRoot[]) XmlFormatter2Helper.SerializeDeserialize( objectArray );
            Assert.AreEqual( deserializedArray.Length, objectArray.Length, "Array length is not correct" );

            long length = deserializedArray.Length;
            for ( long i = 0; i < length; i++)
            {
                string idx = i.ToString();
                SerializationRoot rootObj =  deserializedArray[i];
                // A null element would otherwise show up as a NullReferenceException on the
                // following lines.
                Assert.IsNotNull( rootObj , "Deserialize array element {0} return null object", i );
                Assert.AreEqual( rootObj.Name, XmlFormatter2Helper.StringTestValue+idx, "Name value is not right" );
                Assert.AreEqual( rootObj.Description, XmlFormatter2Helper.StringTestValue+idx, "Description value is not right" );
            }
        }

        /// <summary>
        /// A two-dimensional array comes back with its rank, as a member and with elements that
        /// are fixed up after reading.
        /// </summary>
        [TestMethod]
        public void SerializeArrayTwoDimensionsTest()
        {
            // Wrapping the grid in a Tuple makes it a member of an object. GetLength(1) must be 3
            // columns and grid[1, 0] must be 4, the first value of the second row, so both the
            // rank and the row order survive.
            int[,] grid = ((Tuple<int[,]>) XmlFormatter2Helper.SerializeDeserialize( Tuple.Create( new int[,] { { 1, 2, 3 }, { 4, 5, 6 } } ) )).Item1;
            Assert.AreEqual( 3, grid.GetLength( 1 ), "Array length is not correct" );
            Assert.AreEqual( 4, grid[1, 0], "Array value did not serialize correctly" );

            // A 1 by 2 array with a null first element; the second element must come back as the
            // very instance GetInstance returns, not a copy.
            Singleton[,] singArray = (Singleton[,]) XmlFormatter2Helper.SerializeDeserialize( new Singleton[,] { { null, Singleton.GetInstance() } } );
            Assert.AreSame( Singleton.GetInstance(), singArray[0, 1], "Array element is not the singleton" );
        }
        #endregion

        #region Non-public members
        /// <summary>
        /// Holds the context MSTest assigns through TestContext.
        /// </summary>
        private TestContext m_testContextInstance;
        #endregion
    }

    #endregion XmlFormatter Array Tests
}
