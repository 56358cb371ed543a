/*
 * Round-trip tests for XmlFormatter2: each test builds an object, passes it through
 * XmlFormatter2Helper.SerializeDeserialize, and checks the values that come back. The helper
 * writes the object to a memory buffer with one formatter, then reads it back with a second
 * formatter that gets the same selector and context. The test classes cover collections,
 * ISerializable types, attribute-marked types with nested and derived references, and surrogate
 * selectors for a class and a struct. Tests marked ExpectedException pass only when a
 * SerializationException escapes the round trip. The tests share only the constant test values, so
 * they can run in any order.
 */
namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using global::Microsoft.VisualStudio.TestTools.UnitTesting;
    using Pegasus.Runtime.Serialization.Formatters.Xml;

    public static class XmlFormatter2Helper
    {
        /// <summary>
        /// The number of items the collection, array and reference tests write and expect back.
        /// </summary>
        public const int TestLoops = 100;
        /// <summary>
        /// The angle brackets are reserved in XML markup and the Greek letters are non-ASCII, so
        /// comparing this string after a round trip checks both escaping and character encoding.
        /// </summary>
        public const string StringTestValue = "TestStringValue<αΩ>";
        /// <summary>
        /// The value is negative, so the round trip also checks that the sign survives.
        /// </summary>
        public const int IntTestValue = -105;

        /// <summary>
        /// Default overload: no surrogate selector and a Persistence streaming context, the same
        /// context the surrogate tests build by hand.
        /// </summary>
        public static object SerializeDeserialize(object obj)
        {
            return SerializeDeserialize(obj, null, new StreamingContext(StreamingContextStates.Persistence));
        }

        /// <summary>
        /// Two separate formatter instances are used, so deserialization cannot depend on state
        /// left over from serializing. Both get the same selector and context; a surrogate
        /// registered for one context state is found on both sides only because of this. The result
        /// is returned as object, so a caller's cast throws InvalidCastException if the formatter
        /// rebuilds a different type.
        /// </summary>
        public static object SerializeDeserialize(object obj, SurrogateSelector selector, StreamingContext context)
        {
            byte[] buffer;
            using (MemoryStream stream = new MemoryStream())
            {
                XmlFormatter2 formatter = new XmlFormatter2(selector, context);
                formatter.Serialize(stream, obj);
                // ToArray copies only the written data, so the reader sees the document and
                // nothing after it.
                buffer = stream.ToArray();
            }

            // A stream built over the byte array starts at position 0, so no seek is needed before
            // reading.
            using (MemoryStream stream = new MemoryStream(buffer))
            {
                XmlFormatter2 formatter = new XmlFormatter2(selector, context);
                return formatter.Deserialize(stream);
            }
        }
    }

    [TestClass()]
    public class XmlFormatter2CollectionsTests
    {
        /// <summary>
        /// MSTest assigns this through the TestContext property before each test runs; none of
        /// these tests read it.
        /// </summary>
        private TestContext m_testContextInstance;

        public TestContext TestContext
        {
            get { return m_testContextInstance; }
            set { m_testContextInstance = value; }
        }

        [TestMethod()]
        public void SerializeHashtable()
        {
            // Keys are boxed ints, and the lookups below box i again. Hashtable compares keys by
            // value, so keys 0 to 99 must come back as ints, not strings, for the lookups to hit.
            Hashtable table = new Hashtable();
            for (int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
                    table.Add(i, XmlFormatter2Helper.StringTestValue);

            Hashtable deserValue = (Hashtable)XmlFormatter2Helper.SerializeDeserialize(table);

            int count = deserValue.Count;
            // Checking the count first catches lost or duplicated entries, which the per-key loop
            // alone would not catch for extra keys.
            Assert.IsTrue(count == XmlFormatter2Helper.TestLoops, "Table count is not right");
            for (int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
                Assert.AreEqual((string)deserValue[i], XmlFormatter2Helper.StringTestValue, "Table value is not right");
        }

        [TestMethod()]
        public void SerializeGenericList()
        {
            // Every element holds the same string, so the test checks count and content but not
            // element order.
            List<String> list = new List<string>();
            for (int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
                list.Add(XmlFormatter2Helper.StringTestValue);

            List<String> deserValue = (List<String>)XmlFormatter2Helper.SerializeDeserialize(list);

            int count = deserValue.Count;
            Assert.IsTrue(count == XmlFormatter2Helper.TestLoops, "List count is not right");
            for (int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
                Assert.AreEqual(deserValue[i], XmlFormatter2Helper.StringTestValue, "List value is not right");
        }

        [TestMethod()]
        public void SerializeGenericDictionary()
        {
            // Indexing with a missing key throws KeyNotFoundException, so a lost entry fails the
            // test as an error rather than as an assertion.
            Dictionary<int, string> dictionary = new Dictionary<int, string>();
            for (int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
                dictionary.Add(i, XmlFormatter2Helper.StringTestValue);

            Dictionary<int, string> deserValue = (Dictionary<int, string>)XmlFormatter2Helper.SerializeDeserialize(dictionary);

            int count = deserValue.Count;
            Assert.IsTrue(count == XmlFormatter2Helper.TestLoops, "List count is not right");
            for (int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
                Assert.AreEqual(deserValue[i], XmlFormatter2Helper.StringTestValue, "List value is not right");
        }
    }

    [TestClass()]
    public class XmlFormatter2ISerializationTests
    {
        private TestContext m_testContextInstance;

        public TestContext TestContext
        {
            get { return m_testContextInstance; }
            set { m_testContextInstance = value; }
        }

        [TestMethod()]
        public void SerializeISerializableObjectTest1()
        {
            // Both properties get the special-character string, so the type's own data-writing and
            // data-reading path must round-trip escaped text.
            ISerializableObject obj = new ISerializableObject();
            obj.Name = XmlFormatter2Helper.StringTestValue;
            obj.Description = XmlFormatter2Helper.StringTestValue;

            ISerializableObject deserValue = (ISerializableObject)XmlFormatter2Helper.SerializeDeserialize(obj);

            Assert.IsNotNull(deserValue, "Deserialize return null object");
            Assert.AreEqual<string>(deserValue.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right");
            Assert.AreEqual<string>(deserValue.Description, XmlFormatter2Helper.StringTestValue, "Description value is not right");
        }

        [TestMethod()]
        [ExpectedException(typeof(SerializationException), "Should not allow this class to be serialized")]
        public void SerializeISerializableObjectTest2()
        {
            // No values are set. The test passes only if serializing or deserializing throws
            // SerializationException, so the cast on the next line is never meant to run.
            NonserializationISerializableObject obj = new NonserializationISerializableObject();

            NonserializationISerializableObject deserValue = (NonserializationISerializableObject)XmlFormatter2Helper.SerializeDeserialize(obj);
        }
    }
    
    [TestClass()]
    public class XmlFormatter2SerializableAttributeTests
    {
        private TestContext m_testContextInstance;

        public TestContext TestContext
        {
            get { return m_testContextInstance; }
            set { m_testContextInstance = value; }
        }

        [TestMethod()]
        public void SerializeObjectTest1()
        {
            SerializationRoot obj = new SerializationRoot();
            obj.Name = XmlFormatter2Helper.StringTestValue;
            obj.Description = XmlFormatter2Helper.StringTestValue;

            // The formatter must rebuild the exact runtime type; otherwise this cast throws before
            // any assertion runs.
            SerializationRoot deserValue = (SerializationRoot)XmlFormatter2Helper.SerializeDeserialize(obj);

            Assert.IsNotNull(deserValue, "Deserialize return null object");
            Assert.AreEqual<string>(deserValue.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right");
            Assert.AreEqual<string>(deserValue.Description, XmlFormatter2Helper.StringTestValue, "Description value is not right");
        }

        [TestMethod()]
        public void SerializeObjectTest2()
        {
            SerializationChild obj = new SerializationChild();
            obj.Name = XmlFormatter2Helper.StringTestValue;
            obj.Description = XmlFormatter2Helper.StringTestValue;
            obj.Count = XmlFormatter2Helper.IntTestValue;
            // This field is set so the test can prove it is dropped: the assertion below expects
            // it not to come back as -105.
            obj.NonserializeCount = XmlFormatter2Helper.IntTestValue;

            SerializationChild deserValue = (SerializationChild)XmlFormatter2Helper.SerializeDeserialize(obj);

            Assert.IsNotNull(deserValue, "Deserialize return null object");
            Assert.AreEqual<string>(deserValue.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right");
            Assert.AreEqual<string>(deserValue.Description, XmlFormatter2Helper.StringTestValue, "Description value is not right");
            // OtherObject is never assigned here, so a null reference must round-trip as null
            // rather than as an empty object.
            Assert.IsNull(deserValue.OtherObject, "OtherObject value is not right");
            Assert.AreEqual<int>(deserValue.Count, XmlFormatter2Helper.IntTestValue, "Count value is not right");
            Assert.AreNotEqual<int>(deserValue.NonserializeCount, XmlFormatter2Helper.IntTestValue, "NonCount value is not right");
        }

        [TestMethod()]
        [ExpectedException(typeof(SerializationException), "Expected SerializeException")]
        public void SerializeObjectTest3()
        {
            // Same setup as the surrogate test in XmlFormatter2SurrogateTests; without a selector
            // the test expects SerializationException.
            NonserializationChild obj = new NonserializationChild();
            obj.Name = XmlFormatter2Helper.StringTestValue;
            obj.Description = XmlFormatter2Helper.StringTestValue;
            obj.Count = XmlFormatter2Helper.IntTestValue;

            NonserializationChild deserValue = (NonserializationChild)XmlFormatter2Helper.SerializeDeserialize(obj);
        }

        [TestMethod()]
        public void SerializeObjectTest4()
        {
            SerializationChild obj = new SerializationChild();
            obj.Name = XmlFormatter2Helper.StringTestValue;
            obj.Description = XmlFormatter2Helper.StringTestValue;
            obj.Count = XmlFormatter2Helper.IntTestValue;
            obj.NonserializeCount = XmlFormatter2Helper.IntTestValue;
            // Adds a nested object, so the formatter must write and rebuild a referenced object's
            // fields as well as the root's.
            obj.OtherObject = new SerializationRoot();
            obj.OtherObject.Name = XmlFormatter2Helper.StringTestValue;
            obj.OtherObject.Description = XmlFormatter2Helper.StringTestValue;

            SerializationChild deserValue = (SerializationChild)XmlFormatter2Helper.SerializeDeserialize(obj);

            Assert.IsNotNull(deserValue, "Deserialize return null object");
            Assert.AreEqual<string>(deserValue.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right");
            Assert.AreEqual<string>(deserValue.Description, XmlFormatter2Helper.StringTestValue, "Description value is not right");
            Assert.AreEqual<int>(deserValue.Count, XmlFormatter2Helper.IntTestValue, "Count value is not right");
            // The outer object's excluded field must still differ after the nested object is
            // added.
            Assert.AreNotEqual<int>(deserValue.NonserializeCount, XmlFormatter2Helper.IntTestValue, "NonCount value is not right");
            Assert.IsNotNull(deserValue.OtherObject, "OtherObject value is not right");
            Assert.AreEqual<string>(deserValue.OtherObject.Name, XmlFormatter2Helper.StringTestValue, "OtherObject Name value is not right");
            Assert.AreEqual<string>(deserValue.OtherObject.Description, XmlFormatter2Helper.StringTestValue, "OtherObject Description value is not right");
        }

        [TestMethod()]
        public void SerializeObjectTest5()
        {
            SerializationChild obj = new SerializationChild();
            obj.Name = XmlFormatter2Helper.StringTestValue;
            obj.Description = XmlFormatter2Helper.StringTestValue;
            obj.Count = XmlFormatter2Helper.IntTestValue;
            obj.NonserializeCount = XmlFormatter2Helper.IntTestValue;

            // A SerializationChild stored in OtherObject, which also accepts a SerializationRoot
            // in the previous test. The runtime type must survive, not just the fields the two
            // types share.
            SerializationChild child = new SerializationChild();
            child.Name = XmlFormatter2Helper.StringTestValue;
            child.Description = XmlFormatter2Helper.StringTestValue;
            child.Count = XmlFormatter2Helper.IntTestValue;
            child.NonserializeCount = XmlFormatter2Helper.IntTestValue;
            obj.OtherObject = child;

            SerializationChild deserValue = (SerializationChild)XmlFormatter2Helper.SerializeDeserialize(obj);

            Assert.IsNotNull(deserValue, "Deserialize return null object");
            Assert.AreEqual<string>(deserValue.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right");
            Assert.AreEqual<string>(deserValue.Description, XmlFormatter2Helper.StringTestValue, "Description value is not right");
            Assert.AreEqual<int>(deserValue.Count, XmlFormatter2Helper.IntTestValue, "Count value is not right");
            Assert.AreNotEqual<int>(deserValue.NonserializeCount, XmlFormatter2Helper.IntTestValue, "NonCount value is not right");
            Assert.IsNotNull(deserValue.OtherObject, "OtherObject value is not right");
            // Checks the derived type before the cast below, so a wrong type shows this message
            // instead of an InvalidCastException.
            Assert.IsInstanceOfType(deserValue.OtherObject, typeof(SerializationChild), "OtherObject has wrong type");
            SerializationChild otherObject = (SerializationChild)deserValue.OtherObject;
            Assert.AreEqual<string>(otherObject.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right");
            Assert.AreEqual<string>(otherObject.Description, XmlFormatter2Helper.StringTestValue, "Description value is not right");
            Assert.AreEqual<int>(otherObject.Count, XmlFormatter2Helper.IntTestValue, "Count value is not right");
            // The excluded field is checked on the nested object too, so the exclusion rule must
            // also apply below the root.
            Assert.AreNotEqual<int>(otherObject.NonserializeCount, XmlFormatter2Helper.IntTestValue, "NonCount value is not right");
        }
    }

    [TestClass()]
    public class XmlFormatter2SurrogateTests
    {
        private TestContext m_testContextInstance;

        public TestContext TestContext
        {
            get { return m_testContextInstance; }
            set { m_testContextInstance = value; }
        }

        [TestMethod()]
        public void SerializeObjectSurrogateSelectorTest()
        {
            // Without a selector this type throws in SerializeObjectTest3; here the registered
            // surrogate is expected to supply the data, so the round trip succeeds.
            NonserializationChild obj = new NonserializationChild();
            obj.Name = XmlFormatter2Helper.StringTestValue;
            obj.Description = XmlFormatter2Helper.StringTestValue;
            obj.Count = XmlFormatter2Helper.IntTestValue;

            // SurrogateSelector looks surrogates up by type and by context state. The same context
            // is therefore passed both to AddSurrogate and to the helper, which hands it to both
            // formatters.
            StreamingContext context = new StreamingContext(StreamingContextStates.Persistence);
            SurrogateSelector selector = new SurrogateSelector();
            selector.AddSurrogate(typeof(NonserializationChild), context, new NonChildSerializationSurrogate());

            NonserializationChild deserValue = (NonserializationChild)XmlFormatter2Helper.SerializeDeserialize(obj, selector, context);

            Assert.IsNotNull(deserValue, "Deserialize return null object");
            Assert.AreEqual<string>(deserValue.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right");
            Assert.AreEqual<string>(deserValue.Description, XmlFormatter2Helper.StringTestValue, "Description value is not right");
            Assert.AreEqual<int>(deserValue.Count, XmlFormatter2Helper.IntTestValue, "Count value is not right");
        }

        [TestMethod()]
        public void SerializeStructSurrogateSelectorTest()
        {
            // A struct is boxed when passed as object. The formatter must rebuild it through the
            // surrogate and return it boxed for the unboxing cast below.
            NonserializationStruct obj = new NonserializationStruct();
            obj.Name = XmlFormatter2Helper.StringTestValue;
            obj.Description = XmlFormatter2Helper.StringTestValue;
            obj.Count = XmlFormatter2Helper.IntTestValue;

            StreamingContext context = new StreamingContext(StreamingContextStates.Persistence);
            SurrogateSelector selector = new SurrogateSelector();
            selector.AddSurrogate(typeof(NonserializationStruct), context, new StructSerializationSurrogate());

            // Unboxing a null result into a struct throws NullReferenceException, so no IsNotNull
            // check is needed before the value assertions.
            NonserializationStruct deserValue = (NonserializationStruct)XmlFormatter2Helper.SerializeDeserialize(obj, selector, context);

            Assert.AreEqual<string>(deserValue.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right");
            Assert.AreEqual<string>(deserValue.Description, XmlFormatter2Helper.StringTestValue, "Description value is not right");
            Assert.AreEqual<int>(deserValue.Count, XmlFormatter2Helper.IntTestValue, "Count value is not right");
        }
    }
}
