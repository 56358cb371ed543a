using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections;
using System.Runtime.Serialization;


namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    #region Serializable Objects
    /// <summary>
    /// Serializing this type writes a SingletonObjectRef in its place, as set in GetObjectData. The
    /// singleton tests rely on that substitute resolving back to the single static instance on
    /// deserialization.
    /// </summary>
    [Serializable]
    public class Singleton : ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// This is the one shared instance. Deserialized references are compared against it with
        /// AreSame.
        /// </summary>
        private static Singleton s_instance = new Singleton();

        private Singleton() {}
        
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        
        public void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            // No members are added to the info, so Name is not written for this object. It can
            // only survive a round trip through the shared static instance.
            info.SetType( typeof ( SingletonObjectRef ) );
        }
        
        public static Singleton GetInstance()
        {
            return s_instance;
        }

        public void OnDeserialization( object sender )
        {
        }

        private string m_name;
    }

    [Serializable]
    public class ISerializableObject : ISerializable
    {
        public ISerializableObject() {}

        /// <summary>
        /// This constructor is called on deserialization. The keys must match the names written in
        /// GetObjectData.
        /// </summary>
        protected ISerializableObject( SerializationInfo info, StreamingContext context )
        {
            m_name = info.GetString( "Name" );
            Description = info.GetString( "Description" );
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        public void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "Name", m_name );
            info.AddValue( "Description", Description );
        }

        private string m_name;
        public string Description;
    }

    [Serializable]
    public class SerializationRoot
    {
        public SerializationRoot() {}

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        private string m_name;
        public string Description;
    }

    /// <summary>
    /// This type carries no Serializable attribute, even though its base class does.
    /// </summary>
    public class NonserializationChild : SerializationRoot
    {
        public NonserializationChild() {}

        public int Count
        {
            get
            {
                return m_count;
            }
            set
            {
                m_count = value;
            }
        }

        private int m_count;
    }

    [Serializable]
    public class OnSerializationEventsObject : IDeserializationCallback
    {
        public OnSerializationEventsObject() {}

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        public bool Serializing
        {
            get
            {
                return m_serializing;
            }
        }

        public bool Serialized
        {
            get
            {
                return m_serialized;
            }
        }

        public bool Deserializing
        {
            get
            {
                return m_deserializing;
            }
        }

        public bool Deserialized
        {
            get
            {
                return m_deserialized;
            }
        }

        public bool DeserializeProcessComplete
        {
            get
            {
                return m_deserializeProcessComplete;
            }
        }

        /// <summary>
        /// The four attribute callbacks and OnDeserialization each set their own flag.
        /// SerializeEventsTest uses the flags to check which phase ran on the original object and
        /// which on the copy.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod( StreamingContext context )
        {
            m_serializing = true;
        }
        
        [OnSerialized]
        internal void OnSerializedMethod( StreamingContext context )
        {
            m_serialized = true;
        }
        
        [OnDeserializing]
        internal void OnDeserializingMethod( StreamingContext context )
        {
            m_deserializing = true;
        }
        
        [OnDeserialized]
        internal void OnDeserializedMethod( StreamingContext context )
        {
            m_deserialized = true;
        }

        public void OnDeserialization( object sender )
        {
            m_deserializeProcessComplete = true;
        }

        private string m_name;
        /// <summary>
        /// The flags are NonSerialized, so flags set on the original during serialization are not
        /// carried into the copy. The copy shows only the callbacks it received itself.
        /// </summary>
        [NonSerialized]
        private bool m_serializing;
        [NonSerialized]
        private bool m_serialized;
        [NonSerialized]
        private bool m_deserializing;
        [NonSerialized]
        private bool m_deserialized;
        [NonSerialized]
        private bool m_deserializeProcessComplete;
    }

    [Serializable]
    public class SerializationChild : SerializationRoot
    {
        public SerializationChild() {}

        public SerializationRoot OtherObject
        {
            get
            {
                return m_otherObject;
            }
            set
            {
                m_otherObject = value;
            }
        }

        public int Count
        {
            get
            {
                return m_count;
            }
            set
            {
                m_count = value;
            }
        }

        public int NonserializeCount
        {
            get
            {
                return m_nonCount;
            }
            set
            {
                m_nonCount = value;
            }
        }

        private SerializationRoot m_otherObject;
        private int m_count;
        /// <summary>
        /// This field is NonSerialized, so its value is not written.
        /// SerializeMultipleReferencedObject expects a deserialized object not to report the value
        /// it had before serialization.
        /// </summary>
        [NonSerialized]
        private int m_nonCount = 5;
    }

    #endregion Serializable Objects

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
            const byte step = 2;
            byte val = 0;
            byte[] array = new byte[100] ;
            for ( long i = 0; i < 100; i++)
            {
                array[i] = val;
                val += step;
            }

            byte[] deserializedArray = (byte[]) XmlFormatter2Helper.SerializeDeserialize( array );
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
            int[,] grid = ((Tuple<int[,]>) XmlFormatter2Helper.SerializeDeserialize( Tuple.Create( new int[,] { { 1, 2, 3 }, { 4, 5, 6 } } ) )).Item1;
            Assert.AreEqual( 3, grid.GetLength( 1 ), "Array length is not correct" );
            Assert.AreEqual( 4, grid[1, 0], "Array value did not serialize correctly" );

            Singleton[,] singArray = (Singleton[,]) XmlFormatter2Helper.SerializeDeserialize( new Singleton[,] { { null, Singleton.GetInstance() } } );
            Assert.AreSame( Singleton.GetInstance(), singArray[0, 1], "Array element is not the singleton" );
        }
        #endregion

        #region Non-public members
        private TestContext m_testContextInstance;
        #endregion
    }

    #endregion XmlFormatter Array Tests

    #region XmlFormatter Complex Test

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
                singArray[i] = Singleton.GetInstance();
            }

            Singleton[] deSingArray = (Singleton[]) XmlFormatter2Helper.SerializeDeserialize( singArray );
            Assert.AreEqual( deSingArray.Length, XmlFormatter2Helper.TestLoops, "Array length does not match" );
            for ( int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
            {
                Assert.IsNotNull( deSingArray[i] , "Array element is null" );
                // Every element must resolve to the very same static instance, not to 100 separate
                // copies.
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
            obj.NonserializeCount = XmlFormatter2Helper.IntTestValue;

            for ( int i = 0; i < XmlFormatter2Helper.TestLoops; i++)
            {
                // All 100 table values refer to one object. The test expects the serializer to
                // write it once and restore all entries as a single shared instance.
                singTable.Add( i, obj );
            }

            Hashtable deSingTable = (Hashtable) XmlFormatter2Helper.SerializeDeserialize( singTable );
            int count = deSingTable.Count;
            Assert.AreEqual( count, XmlFormatter2Helper.TestLoops, "Table count is wrong" );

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
                // The NonSerialized field is not restored, so the copy must not carry the -105 set
                // before serialization.
                Assert.AreNotEqual( deObj.NonserializeCount, XmlFormatter2Helper.IntTestValue, "NonCount value is not right" );
                // Every entry must give the first entry's hash code. This type does not override
                // GetHashCode, so this points to one shared instance.
                Assert.AreEqual( deObj.GetHashCode(), hashCode, "Hash code is wrong" );
            }

            // Changing the first entry must show through the last entry. This proves that the
            // entries share one reference rather than holding equal copies.
            firstObj.Name = "New Name";
            Assert.AreEqual( lastObj.Name, "New Name", "The object values did not change as expected." );
        }

        /// <summary>
        /// Two distinct objects that are equal by Equals stay two objects.
        /// </summary>
        [TestMethod]
        public void SerializeEqualObjectsTest()
        {
            object[] copies = (object[]) XmlFormatter2Helper.SerializeDeserialize( new object[] { Tuple.Create( "a" ), Tuple.Create( "a" ) } );
            Assert.AreNotSame( copies[0], copies[1], "Equal objects came back as one" );
        }

        [TestMethod]
        public void SerializeEventsTest()
        {
            OnSerializationEventsObject testObject = new OnSerializationEventsObject();
            testObject.Name = XmlFormatter2Helper.StringTestValue;
            OnSerializationEventsObject deObject = (OnSerializationEventsObject) XmlFormatter2Helper.SerializeDeserialize( testObject );

            // On the original object, only the serialization-side callbacks may have run.
            Assert.IsTrue( testObject.Serializing, "The OnSerializing event was not called in serializliation phase" );
            Assert.IsTrue( testObject.Serialized, "The OnSerialized event was not called in serializliation phase" );
            Assert.IsFalse( testObject.Deserializing, "The OnDeserializing event was called in serializliation phase" );
            Assert.IsFalse( testObject.Deserialized, "The OnDeserialized event was called in serializliation phase." );
            Assert.IsFalse( testObject.DeserializeProcessComplete, "The IDeserializationCallback event was called in serializliation phase." );
            
            Assert.IsNotNull( deObject, "Deserialize return null object" );
            Assert.AreEqual( deObject.Name, XmlFormatter2Helper.StringTestValue, "Name value is not right" );
            // On the copy, only the deserialization-side callbacks may have run. The serialization
            // flags start false because they are NonSerialized.
            Assert.IsFalse( deObject.Serializing, "The OnSerializing event was called in deserializliation phase" );
            Assert.IsFalse( deObject.Serialized, "The OnSerialized event was called in deserializliation phase" );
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
