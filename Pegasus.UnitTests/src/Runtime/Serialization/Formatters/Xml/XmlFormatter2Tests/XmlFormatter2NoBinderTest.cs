using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Runtime.Serialization.Formatters.Xml;

namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    /// <summary>
    /// Round trips with no binder set, and version-1 streams read through the old formatter.
    /// </summary>
    [TestClass]
    public class XmlFormatter2NoBinderTest
    {
        /// <summary>
        /// An ISerializable object, a Type and a char from U+8000 up come back with no binder.
        /// </summary>
        [TestMethod]
        public void SerializeWithoutBinderTest()
        {
            ISerializableObject obj = new ISerializableObject();
            obj.Name = XmlFormatter2Helper.StringTestValue;
            object[] graph = new object[] { '\uFFFD', typeof(SerializationRoot), obj };

            XmlFormatter2 formatter = new XmlFormatter2();
            formatter.Binder = null;
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, graph);
                stream.Position = 0;
                object[] result = (object[])formatter.Deserialize(stream);

                Assert.AreEqual('\uFFFD', result[0]);
                Assert.AreEqual(typeof(SerializationRoot), result[1]);
                Assert.AreEqual(XmlFormatter2Helper.StringTestValue, ((ISerializableObject)result[2]).Name);
            }
        }

        /// <summary>
        /// A stream written by the obsolete version-1 formatter is read by XmlFormatter2.
        /// </summary>
        [TestMethod]
        public void ReadVersion1StreamTest()
        {
            SerializationRoot obj = new SerializationRoot();
            obj.Name = XmlFormatter2Helper.StringTestValue;
            using (MemoryStream stream = new MemoryStream())
            {
#pragma warning disable 618
                new XmlFormatter().Serialize(stream, obj);
#pragma warning restore 618
                stream.Position = 0;
                SerializationRoot result = (SerializationRoot)new XmlFormatter2().Deserialize(stream);

                Assert.AreEqual(XmlFormatter2Helper.StringTestValue, result.Name);
            }
        }

        /// <summary>
        /// An object whose only member holds null, or the text of the null marker, is not read as null.
        /// </summary>
        [TestMethod]
        public void ReadVersion1NullMemberTest()
        {
            Assert.IsNull(((Tuple<string>)ReadVersion1(new Tuple<string>(null))).Item1);
            Assert.AreEqual("NULL", ((Tuple<string>)ReadVersion1(new Tuple<string>("NULL"))).Item1);
        }

        /// <summary>
        /// Under a culture other than the invariant one, a DateTime keeps its milliseconds and kind,
        /// a double all its digits and a two-dimensional array its rank; a char or string of white
        /// space and a carriage return come back exactly.
        /// </summary>
        [TestMethod]
        public void ReadVersion1ValuesTest()
        {
            DateTime time = new DateTime(2020, 12, 31, 13, 0, 0, 123, DateTimeKind.Utc);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                DateTime result = (DateTime)ReadVersion1(time);
                Assert.AreEqual(time, result);
                Assert.AreEqual(DateTimeKind.Utc, result.Kind);
                Assert.AreEqual(0.1 + 0.2, (double)ReadVersion1(0.1 + 0.2));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            int[,] grid = ((Tuple<int[,]>)ReadVersion1(Tuple.Create(new int[,] { { 1, 2, 3 }, { 4, 5, 6 } }))).Item1;
            Assert.AreEqual(3, grid.GetLength(1));
            Assert.AreEqual(4, grid[1, 0]);
            Assert.AreEqual(' ', (char)ReadVersion1(' '));
            Assert.AreEqual(" \r\n", ((Tuple<string>)ReadVersion1(Tuple.Create(" \r\n"))).Item1);
        }

        /// <summary>
        /// A graph that leads back to an object being written is refused, not recursed into without end.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(SerializationException))]
        public void WriteVersion1CycleTest()
        {
            SerializationChild obj = new SerializationChild();
            obj.OtherObject = obj;
            ReadVersion1(obj);
        }

        private static object ReadVersion1(object graph)
        {
            using (MemoryStream stream = new MemoryStream())
            {
#pragma warning disable 618
                new XmlFormatter().Serialize(stream, graph);
#pragma warning restore 618
                stream.Position = 0;
                return new XmlFormatter2().Deserialize(stream);
            }
        }
    }
}
