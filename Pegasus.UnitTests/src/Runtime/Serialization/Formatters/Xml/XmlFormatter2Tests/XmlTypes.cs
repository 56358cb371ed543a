/*
 * Declares sample types for XmlFormatter2 serialization tests, each one showing a different
 * serialization mechanism. One is an ISerializable singleton that redirects its data to another
 * type. Another is an ISerializable type with a deserialization constructor. There are also plain
 * [Serializable] classes with public fields and private backing fields, a subclass lacking
 * [Serializable], a type that records the serialization callbacks, and a subclass with a
 * [NonSerialized] field. The types hold only data and flags, and SerializationChild links to other
 * objects through OtherObject.
 */
using System;
using System.Runtime.Serialization;


namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    #region Serializable Objects
    [Serializable]
    public class Singleton : ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// Created once when the class is initialized. Since the constructor is private,
        /// GetInstance is the only way for code to obtain an instance.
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
            // Records SingletonObjectRef as the type to create on deserialization instead of
            // Singleton. No values are added, so Name is not written.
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
        /// The formatter calls this with the values written by GetObjectData. The key strings must
        /// match exactly, since SerializationInfo.GetString throws when a key is absent.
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

        /// <summary>
        /// Writes the private m_name and the public field. Adding a field means adding it both here
        /// and in the constructor above.
        /// </summary>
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
        /// <summary>
        /// A public field, which default serialization writes along with the private m_name.
        /// </summary>
        public string Description;
    }

    /// <summary>
    /// Lacks [Serializable], and that attribute is not inherited, so this type is not marked
    /// serializable even though its base is.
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
        /// Each callback sets only its own flag. The serializing pair marks the source object,
        /// while the deserializing pair and OnDeserialization mark the rebuilt one.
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
        /// These flags are [NonSerialized], so a rebuilt object carries none of the source's values
        /// and shows only the deserialization callbacks that ran on it.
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

        /// <summary>
        /// Can refer to another SerializationRoot or one of its subclasses, so an instance can head
        /// a graph of objects rather than stand alone.
        /// </summary>
        private SerializationRoot m_otherObject;
        private int m_count;
        [NonSerialized]
        private int m_nonCount = 5;
    }

    #endregion Serializable Objects
}
