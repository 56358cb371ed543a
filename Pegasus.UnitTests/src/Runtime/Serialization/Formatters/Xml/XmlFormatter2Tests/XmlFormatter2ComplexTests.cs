/*
 * Round-trips object graphs through XmlFormatter2Helper.SerializeDeserialize and checks how object
 * identity survives. A singleton must come back as the live instance, and one object stored under
 * many keys must come back as one shared object. Two distinct objects that compare equal must stay
 * distinct. The last test checks that serialization callbacks run on the right side: the source
 * object sees only the writing events and the copy only the reading ones. The tests share the
 * helper's constants StringTestValue, IntTestValue and TestLoops.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections;


namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    #region XmlFormatter Complex Test

    /// <summary>
    /// MSTest creates a fresh instance of this class for each test method and sets TestContext
    /// before that test runs.
    /// </summary>
    [TestClass]
    public class XmlFormatter2ComplexTests
    {
        #region Constructor
        public XmlFormatter2ComplexTests() {}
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
        public void SerializeObjectReferencesTest1()
        {
            // If deserialization resolves to the live singleton, as the next test requires, the
            // Name check below passes through that same instance rather than through a stored copy
            // of Name.
            Singleton sing = Singleton.GetInstance();
            sing.Name = XmlFormatter2Helper.StringTestValue;
            Singleton deSing = (Singleton) XmlFormatter2Helper.SerializeDeserialize( sing );
            Assert.AreEqual( deSing.Name, XmlFormatter2Helper.StringTestValue, "The name value is not correct" );
        }

        [TestMethod]
        public void SerializeObjectReferencesTest2()
        {
            Singleton[] singArray = new Singleton[XmlFormatter2Helper.TestLoops];
            for ( int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
            {
                // Every slot gets the same instance, so the array holds TestLoops references to
                // one object.
                singArray[i] = Singleton.GetInstance();
            }

            Singleton[] deSingArray = (Singleton[]) XmlFormatter2Helper.SerializeDeserialize( singArray );
            Assert.AreEqual( deSingArray.Length, XmlFormatter2Helper.TestLoops, "Array length does not match" );
            for ( int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
            {
                Assert.IsNotNull( deSingArray[i] , "Array element is null" );
                // The element must be identical to the live instance, not merely equal to it, so
                // the formatter has to resolve the stored singleton back to it instead of building
                // a new object.
                Assert.AreSame( deSingArray[i], Singleton.GetInstance() , "Array element is not the singleton" );
            }
        }

        [TestMethod]
        public void SerializeMultipleReferencedObject()
        {
            Hashtable singTable = new Hashtable();

            SerializationChild obj = new SerializationChild();
            obj.Name = XmlFormatter2Helper.StringTestValue;
            obj.Description = XmlFormatter2Helper.StringTestValue;
            obj.Count = XmlFormatter2Helper.IntTestValue;
            // NonserializeCount is set like the other members, but the loop below expects it not
            // to survive the round trip.
            obj.NonserializeCount = XmlFormatter2Helper.IntTestValue;

            for ( int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
            {
                // The one object goes in under the boxed int keys 0 to TestLoops-1, which is why
                // the lookups below index with ints.
                singTable.Add( i, obj );
            }

            Hashtable deSingTable = (Hashtable) XmlFormatter2Helper.SerializeDeserialize( singTable );
            int count = deSingTable.Count;
            Assert.AreEqual( count, XmlFormatter2Helper.TestLoops, "Table count is wrong" );

            // With TestLoops of zero the count check still passes, but deSingTable[0] is null and
            // GetHashCode throws, so the test needs at least one loop.
            SerializationChild firstObj = (SerializationChild)deSingTable[0];
            int hashCode = firstObj.GetHashCode();
            SerializationChild lastObj = (SerializationChild)deSingTable[count-1];

            for ( int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
            {
                SerializationChild deObj = (SerializationChild) deSingTable[i];
                Assert.IsNotNull( deObj, "Deserialize return null object" );
                Assert.AreEqual( deObj.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right" );
                Assert.AreEqual( deObj.Description, XmlFormatter2Helper.StringTestValue, "Description value is not right" );
                Assert.IsNull( deObj.OtherObject, "OtherObject value is not right" );
                Assert.AreEqual( deObj.Count, XmlFormatter2Helper.IntTestValue, "Count value is not right" );
                Assert.AreNotEqual( deObj.NonserializeCount, XmlFormatter2Helper.IntTestValue, "NonCount value is not right" );
                // Equal hash codes alone do not prove that the entries are one object; the rename
                // check below does.
                Assert.AreEqual( deObj.GetHashCode(), hashCode, "Hash code is wrong" );
            }

            firstObj.Name = "New Name";
            // The new name shows through lastObj only if the formatter rebuilt one shared object
            // rather than one copy per key.
            Assert.AreEqual( lastObj.Name, "New Name", "The object values did not change as expected." );
        }

        /// <summary>
        /// Two distinct objects that are equal by Equals stay two objects.
        /// </summary>
        [TestMethod]
        public void SerializeEqualObjectsTest()
        {
            // Tuple.Create gives two separate objects that are equal by value, so a formatter that
            // matched references by Equals or hash code would merge them into one.
            object[] copies = (object[]) XmlFormatter2Helper.SerializeDeserialize( new object[] { Tuple.Create( "a" ), Tuple.Create( "a" ) } );
            Assert.AreNotSame( copies[0], copies[1], "Equal objects came back as one" );
        }

        [TestMethod]
        public void SerializeEventsTest()
        {
            OnSerializationEventsObject testObject = new OnSerializationEventsObject();
            testObject.Name = XmlFormatter2Helper.StringTestValue;
            OnSerializationEventsObject deObject = (OnSerializationEventsObject) XmlFormatter2Helper.SerializeDeserialize( testObject );

            // These checks on the source object run after the full round trip, so they also prove
            // that deserializing did not call back into it.
            Assert.IsTrue( testObject.Serializing, "The OnSerializing event was not called in serializliation phase" );
            Assert.IsTrue( testObject.Serialized, "The OnSerialized event was not called in serializliation phase" );
            Assert.IsFalse( testObject.Deserializing, "The OnDeserializing event was called in serializliation phase" );
            Assert.IsFalse( testObject.Deserialized, "The OnDeserialized event was called in serializliation phase." );
            Assert.IsFalse( testObject.DeserializeProcessComplete, "The IDeserializationCallback event was called in serializliation phase." );
            
            Assert.IsNotNull( deObject, "Deserialize return null object" );
            Assert.AreEqual( deObject.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right" );
            Assert.IsFalse( deObject.Serializing, "The OnSerializing event was called in deserializliation phase" );
            Assert.IsFalse( deObject.Serialized, "The OnSerialized event was called in deserializliation phase" );
            // The copy must report all three reading-side callbacks, including the
            // IDeserializationCallback completion.
            Assert.IsTrue ( deObject.Deserializing, "The OnDeserializing event was not called in deserializliation phase" );
            Assert.IsTrue ( deObject.Deserialized, "The OnDeserialized event was not called in deserializliation phase." );
            Assert.IsTrue ( deObject.DeserializeProcessComplete, "The IDeserializationCallback event was not called in deserializliation phase." );
        }
        #endregion

        #region Non-public members
        private TestContext m_testContextInstance;
        #endregion
    }

    #endregion XmlFormatter Complex Tests
}
