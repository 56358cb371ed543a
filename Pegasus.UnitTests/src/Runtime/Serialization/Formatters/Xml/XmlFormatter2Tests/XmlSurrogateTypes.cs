namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Written in place of a Singleton; resolves back to the one static instance.
    /// </summary>
    [Serializable]
    public class SingletonObjectRef : IObjectReference
    {
        public object GetRealObject(StreamingContext context)
        {
            return Singleton.GetInstance();
        }
    }

    /// <summary>
    /// Implements ISerializable but is not marked Serializable, so formatters must refuse it.
    /// </summary>
    public class NonserializationISerializableObject : ISerializable
    {
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }

    /// <summary>
    /// Writes and reads the members of a NonserializationChild.
    /// </summary>
    public class NonChildSerializationSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            NonserializationChild child = (NonserializationChild)obj;
            info.AddValue("Name", child.Name);
            info.AddValue("Description", child.Description);
            info.AddValue("Count", child.Count);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            NonserializationChild child = (NonserializationChild)obj;
            child.Name = info.GetString("Name");
            child.Description = info.GetString("Description");
            child.Count = info.GetInt32("Count");
            return child;
        }
    }

    /// <summary>
    /// Writes and reads the fields of a NonserializationStruct; returns the filled boxed value.
    /// </summary>
    public class StructSerializationSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            NonserializationStruct value = (NonserializationStruct)obj;
            info.AddValue("Name", value.Name);
            info.AddValue("Description", value.Description);
            info.AddValue("Count", value.Count);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            NonserializationStruct value = (NonserializationStruct)obj;
            value.Name = info.GetString("Name");
            value.Description = info.GetString("Description");
            value.Count = info.GetInt32("Count");
            return value;
        }
    }
}
