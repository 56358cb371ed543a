/*
 * Turns an object graph into an XML document and rebuilds the graph from such a document, using
 * the standard hooks: surrogates, ISerializable and field-by-field copying. Serialize resets the
 * type and object managers and walks the graph through WriteMember, which hands primitives,
 * strings, byte arrays, types and arrays to dedicated writers and everything else to
 * WriteObjectRef. It then appends a TypeReferences table that maps each numeric TypeRef to an
 * assembly-qualified name. Deserialize loads the whole document, fills the type manager from that
 * table first, then walks ObjectGraph through ReadMember, whose dispatch mirrors WriteMember. The
 * writer, the document and both managers are instance fields, so an instance must handle one call
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Xml;

using log4net;
using Pegasus.Reflection;

namespace Pegasus.Runtime.Serialization.Formatters.Xml
{
  /// <summary>
  /// Class to perform serialization using Xml as the format.
  /// You must use one of the .Net serialization constructors.
  /// </summary>
  /// <example>
  /// [Serializable]
  /// public class MyClass
  /// {
  ///   /* This function is required and must look like the example below */
  ///   public MyClass(SerializationInfo info, StreamingContext context){}
  ///   
  ///   public void Serialize()
  ///   {
  ///     XmlFormatter2 ser = new XmlFormatter2();
  ///     MemoryStream ms = new MemoryStream();
  ///     ser.Serialize(ms, this);
  ///   }
  /// }
  /// </example>
  public class XmlFormatter2 : IFormatter
  {
    #region Member Variables
    /// <summary>
    /// Shared by all instances; only Serialize logs, and it rethrows after logging.
    /// </summary>
    private static log4net.ILog s_logger = LogManager.GetLogger(typeof(XmlFormatter2));

    /// <summary>
    /// Null means no surrogates: WriteObjectBySurrogate and LoadSerializationSurrogate then find
    /// none, so every object goes through the ISerializable or member-by-member path.
    /// </summary>
    private ISurrogateSelector        m_surrogateSelector = null;
    /// <summary>
    /// Passed to surrogates, ISerializable calls, the object manager's Reset and GetRealObject; the
    /// default sets every StreamingContextStates flag.
    /// </summary>
    private StreamingContext          m_streamingContext = new StreamingContext(StreamingContextStates.All);
    /// <summary>
    /// When set to null, type names are resolved with Type.GetType instead of BindToType in
    /// WriteSerializationTypeRef, ReadType and ReadTypeRefTable.
    /// </summary>
    private SerializationBinder       m_binder = new ObjectSerializationBinder();
    private XmlWriterSettings         m_xmlSettings = new XmlWriterSettings();

    /// <summary>
    /// Only non-null inside Serialize, whose finally block closes and clears it, so the Write
    /// helpers can only run from within a Serialize call.
    /// </summary>
    private XmlWriter                 m_xmlWriter = null;
    /// <summary>
    /// Holds the parsed input only for the length of Deserialize; the finally block drops it.
    /// </summary>
    private XmlDocument               m_xmlDoc = null;
    /// <summary>
    /// Assigns object ids, tracks objects already written or read, records fixups for
    /// IObjectReference values and fires the serialization callbacks; it is reset at the start of
    /// every call.
    /// </summary>
    private FormatterObjectManager    m_objectManager = new FormatterObjectManager();
    /// <summary>
    /// Maps each Type to the numeric id written in TypeRef attributes; while writing it collects
    /// the ids, and while reading it is filled from the TypeReferences table.
    /// </summary>
    private FormatterTypeManager      m_typeManager = new FormatterTypeManager();
    /// <summary>
    /// Written as the Version attribute; Deserialize accepts any stream version less than or equal
    /// to this, so 1.0 and 2.0 load but 2.1 is rejected.
    /// </summary>
    private readonly Version          CurrentVersion = new Version(2, 0);
    /// <summary>
    /// Null by default, in which case ConvertDataTypes falls back to Convert.ChangeType.
    /// </summary>
    private IFormatterConverter       m_deserializationTypeConverter = null;
    #endregion

    #region Constructors
    /// <summary>
    /// Default constructor.
    /// </summary>
    public XmlFormatter2()
    {
      // Document conformance requires exactly one root element, which Serialize supplies as
      // XmlFormatter.
      m_xmlSettings.ConformanceLevel = ConformanceLevel.Document;
      // UTF-8 without a byte order mark; together with the omitted declaration, the output begins
      // directly with the root element.
      m_xmlSettings.Encoding         = new System.Text.UTF8Encoding(false);
      m_xmlSettings.Indent           = true;
      m_xmlSettings.OmitXmlDeclaration = true;
      // Entitize writes line breaks in text as character references, so carriage returns inside
      // string values survive the newline normalization applied when the document is loaded.
      m_xmlSettings.NewLineHandling  = NewLineHandling.Entitize;
    }

    /// <summary>
    /// Constructor with surrogate and streaming context.
    /// </summary>
    /// <param name="surrogateSelector">Surrogate selector.</param>
    /// <param name="streamingContext">Streaming context.</param>
    public XmlFormatter2( ISurrogateSelector surrogateSelector,
                          StreamingContext streamingContext )
                        : this()
    {
      // Both values replace the defaults set by the chained default constructor; passing a null
      // selector disables surrogates.
      m_surrogateSelector  = surrogateSelector;
      m_streamingContext   = streamingContext;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Binder class.
    /// </summary>
    public SerializationBinder Binder
    {
      get{ return m_binder;}
      set{ m_binder = value;}
    }

    /// <summary>
    /// Dynamic streaming context.
    /// </summary>
    public StreamingContext Context
    {
      get{ return m_streamingContext;}
      set{ m_streamingContext = value;}
    }

    /// <summary>
    /// Surrogate seclector.
    /// </summary>
    public ISurrogateSelector SurrogateSelector
    {
      get{ return m_surrogateSelector;}
      set{ m_surrogateSelector = value;}
    }

    /// <summary>
    /// The xml settings that are used when creating the serialized output.
    /// </summary>
    public XmlWriterSettings XmlSettings
    {
        // Returns the live settings object, so changes made before calling Serialize apply to the
        // XmlWriter it creates; there is no setter.
        get { return m_xmlSettings; }
    }

    /// <summary>
    /// Used for inflating variables during deserialization.
    /// </summary>
    public IFormatterConverter DeserializationTypeConverter
    {
      get{ return m_deserializationTypeConverter;}
      set{ m_deserializationTypeConverter = value;}
    }
    #endregion

    #region IFormatter Members
    /// <summary>
    /// Serialize an object into the stream.
    /// Please user one of the .Net Serialize constructors.
    /// </summary>
    /// <param name="serializationStream">Stream object.</param>
    /// <param name="graph">Objet to serialize.</param>
    public void Serialize(Stream serializationStream, object graph)
    {
      try
      {
        // cleanup elements in type and object managers
        m_typeManager.Reset();
        m_objectManager.Reset(m_streamingContext);

        // create xml writer object used to serialize the object
        m_xmlWriter = XmlWriter.Create(serializationStream, m_xmlSettings);
        // WriteStartDocument emits no declaration here because the settings omit it; the root
        // element that follows is what Deserialize looks for to recognise this format.
        m_xmlWriter.WriteStartDocument();
        m_xmlWriter.WriteStartElement("XmlFormatter");
        // Version(2,0).ToString() gives 2.0, which Deserialize parses back with the Version
        // constructor.
        m_xmlWriter.WriteAttributeString("Version", CurrentVersion.ToString());

        // Serialize the object graph into xml.
        // When done with the graph, output the list of types in the file.
        WriteMember("ObjectGraph", graph);
        // The table comes after the graph because the type manager only knows every type once the
        // whole graph has been walked; Deserialize finds the table by name, so its position in the
        // document does not matter.
        WriteTypeRefTable();

        m_xmlWriter.WriteEndElement();
        m_xmlWriter.WriteEndDocument();
        // Flush pushes buffered output into the caller's stream before the finally block closes
        // the writer.
        m_xmlWriter.Flush();
      }
      catch( Exception e )
      {
        s_logger.Error("Serialize failed", e);
        // A bare throw keeps the original exception and its stack trace for the caller.
        throw;
      }
      finally
      {
        // finished serializing so clean up
        if(m_xmlWriter != null)
        {
          // Runs on failure too; unless XmlSettings.CloseOutput was set, closing the writer leaves
          // the caller's stream open. Clearing the field keeps the next call from seeing a closed
          // writer.
          m_xmlWriter.Close();
          m_xmlWriter=null;
        }
      }
    }

    /// <summary>
    /// Deserialized the stream into an object.
    /// If the stream passed in has not be serialized by this class
    /// then the function will attempt to forward the deserialization
    /// to the .Net deserializer.
    /// </summary>
    /// <param name="serializationStream">Stream containing the serialized data.</param>
    /// <returns>The deserialized object.</returns>
    public object Deserialize(Stream serializationStream)
    {
      object obj=null;

      try
      {
        // load the stream into an xml document for processing
        m_xmlDoc = new XmlDocument();
        // With no resolver, loading does not fetch external DTDs or entities named in the input.
        m_xmlDoc.XmlResolver = null;
        // The whole stream is parsed before anything is interpreted, so lookups by element name
        // work whatever the element order; malformed XML throws XmlException here.
        m_xmlDoc.Load(serializationStream);

        // make sure this stream was serialized by this object
        XmlNode node = m_xmlDoc.SelectSingleNode("XmlFormatter");
        // A null node means the document has no XmlFormatter root, which sends it to the fallback
        // branch at the bottom.
        if (node != null)
        {
          // make sure the stream is not serialized with a newer version of this object
          XmlAttribute versionAttrib = node.Attributes["Version"];
          if (versionAttrib != null)
          {
            // A malformed Version value such as abc makes the Version constructor throw before the
            // comparison is reached.
            Version streamVersion = new Version(versionAttrib.InnerText);
            if (streamVersion <= CurrentVersion)
            {
              // cleanup elements in type and object managers
              m_typeManager.Reset();
              m_objectManager.Reset(m_streamingContext);

              // verify the type reference table is at the beginning of the stream
              // so that we can load it prior to processing the graph
              XmlNode tableNode = node.SelectSingleNode("TypeReferences");
              if (tableNode != null)
              {
                // prepare a type manager object used during deserialization to
                // map references to types
                ReadTypeRefTable(tableNode);

                // verify there is an object to read, probably should always be true
                XmlNode graphNode = node.SelectSingleNode("ObjectGraph");
                if (graphNode != null)
                {
                  // start the graph and once it is done, process it's fixups
                  obj = ReadMember(graphNode);
                  // Fixups run only after the whole graph is read, so IObjectReference values
                  // registered by ReadArray and ReadObjectBySerializableAttribute are patched into
                  // their slots once every object exists.
                  m_objectManager.FixupObjectGraph();

                  // this code can only execute if we have multiple objects and the root of the object graph
                  // appeared after another serialized item.  In 99% of cases 'obj' will already be initialized.
                  if ((obj == null) && (m_objectManager.RootObjectId > 0))
                  {
                    obj = m_objectManager.GetObject(m_objectManager.RootObjectId);
                  }

                  // its possible that the object needs to provide the proxy instance that should be used
                  // when a deserialization is completed.  this is done via IObjectReference.
                  if (obj is IObjectReference)
                  {
                    // The object returned here replaces the root and is what the caller receives.
                    obj = ((IObjectReference)obj).GetRealObject(m_streamingContext);
                  }

                  // fire off all the events that should be fired
                  m_objectManager.FireOnDeserializationCompleteEvent();
                }
                else
                {
                  throw new SerializationException("ObjectGraph tag is missing.");
                }
              }
              else
              {
                throw new SerializationException("TypeReferences tag is missing.");
              }
            }
            else
            {
              throw new SerializationException("The stream was serializied by a newer version of the XmlFormatter class, version " + streamVersion + ". This version " + CurrentVersion + " can not deserailize the stream.");
            }
          }
          else
          {
            // None of these SerializationExceptions is caught in this method; they reach the
            // caller after the finally block clears the document.
            throw new SerializationException("XmlFormatter tag is missing version attribute");
          }
        }
        // else we assume that the stream was serialized using .Net's Xml Serializer so forward the 
        // deserialization request to that class
        else
        {
          // reset the the begining of the stream
          serializationStream.Seek(0, SeekOrigin.Begin);

          // use the xml deserializer to decode the stream
          XmlFormatter sxf = new XmlFormatter();
          // The fallback reads from the position restored by the Seek above, so a stream that
          // cannot seek fails with NotSupportedException before this call is made.
          obj = sxf.Deserialize(serializationStream);
        }
      }
      finally
      {
        // Runs on success and failure alike, so the formatter never keeps the parsed document
        // alive.
        m_xmlDoc = null;
      }

      return obj;
    }
    #endregion

    #region Xml Helper Functions
    // used by Serialize functions

    /// <summary>
    /// Workhorse for serializing a member or object.  There are several special
    /// cases that are handled by specific functions.  Any circular references
    /// are determined in the WriteObjectRef function.
    /// </summary>
    /// <param name="memberName">Name of the member.</param>
    /// <param name="data">Data for the member.</param>
    protected void WriteMember(string memberName, object data)
    {
      // handle the special case when there is no data for this instance
      if (data == null)
      {
        // A null is written as an object reference of type object, giving an element whose text is
        // null, which ReadObject recognises.
        WriteObjectRef(data, memberName, typeof(object));
        return;
      }

      // get the corresponding .Net type information and check for the
      // special types that we handle explicitly
      Type memberType = data.GetType();
      // Checks compare the exact runtime type, so enums and unlisted value types fall through to
      // WriteObjectRef; the order of checks must match ReadMember so each writer's output reaches
      // the matching reader.
      if (memberType == typeof(Boolean))	// System.Boolean
      {
        WriteBoolean((Boolean)data, memberName);
        return;
      }
      if (memberType == typeof(Byte)) // System.Byte
      {
        WriteByte((Byte)data, memberName);
        return;
      }
      if (memberType == typeof(SByte))	// System.SByte	
      {
        WriteSByte((SByte)data, memberName);
        return;
      }
      if (memberType == typeof(Char))	// System.Char	
      {
        WriteChar((Char)data, memberName);
        return;
      }
      if (memberType == typeof(UInt16))	// System.UInt16	
      {
        WriteUInt16((UInt16)data, memberName);
        return;
      }
      if (memberType == typeof(Int16))	// System.Int16	
      {
        WriteInt16((Int16)data, memberName);
        return;
      }
      if (memberType == typeof(UInt32))	// System.UInt32
      {
        WriteUInt32((UInt32)data, memberName);
        return;
      }
      if (memberType == typeof(Int32))	// System.Int32
      {
        WriteInt32((Int32)data, memberName);
        return;
      }
      if (memberType == typeof(UInt64))	// System.UInt64	
      {
        WriteUInt64((UInt64)data, memberName);
        return;
      }
      if (memberType == typeof(Int64))	// System.Int64	
      {
        WriteInt64((Int64)data, memberName);
        return;
      }
      if (memberType == typeof(Single))	// System.Single
      {
        WriteSingle((Single)data, memberName);
        return;
      }
      if (memberType == typeof(Double))	// System.Double
      {
        WriteDouble((Double)data, memberName);
        return;
      }
      if (memberType == typeof(Decimal))	// System.Decimal
      {
        WriteDecimal((Decimal)data, memberName);
        return;
      }
      if (memberType == typeof(String))	// System.String			
      {
        WriteString((String)data, memberName);
        return;
      }
      if (memberType == typeof(Byte[]))// System.Byte[]
      {
        WriteByteArray((Byte[])data, memberName);
        return;
      }
      // Type objects report System.RuntimeType as their runtime type rather than System.Type, so
      // the name check is what routes a typeof value to WriteType.
      if ((memberType == typeof(Type)) || 
          (memberType.FullName == "System.RuntimeType"))	// System.RuntimeType,, System.RuntimeType is a anonymous object
      {
        WriteType((Type)data, memberName);
        return;
      }
      if (memberType.IsArray)
      {
        // Byte arrays were caught above, so every other array arrives here, including jagged
        // arrays whose inner arrays recurse back through WriteMember.
        WriteArray(data, memberName, memberType);
        return;
      }

      WriteObjectRef(data, memberName, memberType);
    }

    /// <summary>
    /// Write a boolean value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteBoolean(bool value, string name)
    {
      // Booleans are written through ToString as True or False, which Convert.ToBoolean reads
      // back.
      WriteIntegerType(value, name);
    }

    /// <summary>
    /// Write an unsigned byte value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteByte(byte value, string name)
    {
      WriteIntegerType(value, name);
    }

    /// <summary>
    /// Write an signed byte value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteSByte(sbyte value, string name)
    {
      WriteIntegerType(value, name);
    }

    /// <summary>
    /// Write an 16 bit char value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteChar(char value, string name)
    {
      m_xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
      WriteTypeRefAttribute(value.GetType());
      // Written as its UTF-16 code, so 'A' becomes 65 and ReadMember casts Convert.ToInt32 of 65
      // back to 'A'; control characters therefore never appear as raw XML text.
      m_xmlWriter.WriteValue((int)value);
      m_xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Write an unsigned 16 bit value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the type.</param>
    protected void WriteUInt16(ushort value, string name)
    {
      WriteIntegerType(value, name);
    }

    /// <summary>
    /// Write an signed 16 bit value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteInt16(short value, string name)
    {
      WriteIntegerType(value, name);
    }

    /// <summary>
    /// Write an unsigned 32 bit value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteUInt32(uint value, string name)
    {
      WriteIntegerType(value, name);
    }

    /// <summary>
    /// Write an signed 32 bit value to the stream.
    /// </summary>
    /// <param name="value">Value to writer.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteInt32(int value, string name)
    {
      WriteIntegerType(value, name);
    }

    /// <summary>
    /// Write an unsigned 64 bit value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteUInt64(ulong value, string name)
    {
      WriteIntegerType(value, name);
    }

    /// <summary>
    /// Write an signed 64 bit value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteInt64(long value, string name)
    {
      WriteIntegerType(value, name);
    }

    /// <summary>
    /// Write a 32 bit floating point value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteSingle(float value, string name)
    {
      // BitConverter supplies the four bytes in the machine's byte order, and ReadMember rebuilds
      // the value with BitConverter in that same order.
      WriteNonIntegerType(value, BitConverter.GetBytes(value), name);
    }

    /// <summary>
    /// Write a 64 bit floating point value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteDouble(double value, string name)
    {
      // Same storage as Single, with eight bytes.
      WriteNonIntegerType(value, BitConverter.GetBytes(value), name);
    }

    /// <summary>
    /// Write a decimal value to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteDecimal(decimal value, string name)
    {
      // Decimal uses the integer writer: ToString formats with the current culture and
      // Convert.ToDecimal parses with the reading thread's culture, so both sides must use the
      // same decimal separator.
      WriteIntegerType(value, name);
    }

    /// <summary>
    /// Write a string to the stream.
    /// </summary>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    protected virtual void WriteString(string value, string name)
    {
      m_xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
      // Only reached with a non-null string because WriteMember handles null first.
      WriteTypeRefAttribute(value.GetType());
      // keeps a string of white space only from being dropped when the document is loaded
      m_xmlWriter.WriteAttributeString("xml", "space", null, "preserve");
      // WriteValue escapes markup characters such as < and &, and InnerText on the reading side
      // returns the unescaped text.
      m_xmlWriter.WriteValue(value);
      m_xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Write an array of bytes to the stream.
    /// </summary>
    /// <param name="bytes">Array to write.</param>
    /// <param name="name">Name of the value.</param>
    protected void WriteByteArray(byte[] bytes, string name)
    {
      m_xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
      WriteTypeRefAttribute(typeof(Byte[]));
      // ReadByteArray checks this flag to choose Base64 decoding over reading the bytes element by
      // element.
      m_xmlWriter.WriteAttributeString("Base64String", "true");
      // Base64 turns every three bytes into four characters, so a 300-byte array becomes one
      // 400-character text node instead of 300 child elements.
      m_xmlWriter.WriteValue(Convert.ToBase64String(bytes));
      m_xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Write a .Net Type element to the stream.
    /// </summary>
    /// <param name="value">Type to write.</param>
    /// <param name="name">Name of the type.</param>
    protected virtual void WriteType(Type value, string name)
    {
      m_xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
      // The TypeRef is always System.Type, even for runtime type objects, and the text holds the
      // assembly-qualified name that ReadType resolves.
      WriteTypeRefAttribute(typeof(Type));
      m_xmlWriter.WriteValue(value.AssemblyQualifiedName);
      m_xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Write an array to the stream.
    /// </summary>
    /// <param name="obj">Object that is the array.</param>
    /// <param name="name">Name of the array object.</param>
    /// <param name="memberType">.Net type of the array.</param>
    protected void WriteArray(object obj, string name, Type memberType)
    {
      m_xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
      WriteTypeRefAttribute(obj.GetType());
      // Every item gets the same tag, the array name plus _element, so for an array named Items
      // each child is Items_element; ReadArray relies on child order, not on these names.
      string memberName = name + "_element";
      Array array = (Array)obj;
      // an array of more than one dimension writes the length of each, so it is read back
      // with its rank
      if (array.Rank > 1)
      {
        // Written before the loop because an XmlWriter accepts attributes only while the start tag
        // is open, before the first child element.
        m_xmlWriter.WriteAttributeString("Lengths", FormatterObjectManager.GetArrayLengths(array));
      }
      // foreach walks a multi-dimensional array with the last index changing fastest, so a 2x3
      // array writes [0,0], [0,1], [0,2], [1,0] and so on; ReadArray passes each child's flat
      // position to SetArrayValue in that order.
      foreach( object item in array )
      {
        // Each item goes through WriteMember, so a null item becomes a null element and a repeated
        // object becomes an ObjectRef.
        WriteMember(memberName, item);
      }
      m_xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Write an object to the stream.  This function handles the case when an object
    /// is referenced multiple times.
    /// </summary>
    /// <param name="value">Object to write.</param>
    /// <param name="name">Name of the object.</param>
    /// <param name="memberType">.Net type of the object.</param>
    protected virtual void WriteObjectRef(object value, string name, Type memberType)
    {
      m_xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
      // The TypeRef is the type handed in by the caller: the runtime type from WriteMember, or
      // object for null.
      WriteTypeRefAttribute(memberType);

      // Determine if the object is a reference to a previously serialized object
      // or we need to serialize the object.
      // We handle the 'null' by providing specific code paths for it.
      if (value != null)
      {
        bool firstTime = false;
        // The manager returns the object's id and whether it is seen for the first time; a later
        // encounter of the same object, including one inside its own members, is written as an
        // ObjectRef instead of being serialized again.
        long objectId = m_objectManager.GetObjectId(value, out firstTime);

        if (firstTime)
        {
          // fire event that notifies any OnSerializing attribute on this object
          m_objectManager.FireOnSerializingEvent(value);

          // add the id so we can place it in the object reference table
          m_xmlWriter.WriteAttributeString("ObjectId", objectId.ToString());

          // determine if any surrogates are specified so that they can be
          // used to serialize the object instead
          if (!WriteObjectBySurrogate(value, memberType))
          {
            // now determine if the object is serializable and use one of the two
            // mechanisms provided in the .Net standard
            if (memberType.IsSerializable)
            {
              // The ISerializable path sits inside the IsSerializable check, so a type that
              // implements ISerializable without [Serializable] still throws below; a surrogate,
              // tried first, is the only way to write such a type.
              if (!WriteObjectByISerializable(value, memberType))
              {
                // GetSerializableMembers returns the fields the runtime would serialize, skipping
                // [NonSerialized] ones, and GetObjectData reads their values in the same order, so
                // data[i] belongs to mi[i].
                MemberInfo[] mi = FormatterServices.GetSerializableMembers(memberType);
                object[] data = FormatterServices.GetObjectData(value, mi);
                int memberCount = mi.Length;
                for (int i=0; i<memberCount; i++)
                {
                  // Member names become element tags through EncodeName in the writer, so a name
                  // with characters XML does not allow is stored encoded; for example, my field
                  // becomes my_x0020_field.
                  WriteMember(mi[i].Name, data[i]);
                }
              }
            }
            else
            {
              // Thrown after OnSerializing has fired and the ObjectId attribute was written;
              // Serialize logs the exception and rethrows it.
              throw new SerializationException("Object type " + memberType.FullName + " is not marked as Serializable.");
            }
          }
     
          // call any method that requested an OnSerialized event
          m_objectManager.FireOnSerializedEvent(value);
        }
        else
        {
          // this is an object reference we have already seen so we just
          // write the id into the stream and return
          m_xmlWriter.WriteAttributeString("ObjectRef", objectId.ToString());
        }
      }
      else
      {
        // The literal text null is the marker ReadObject tests for; the element still carries a
        // TypeRef for object.
        m_xmlWriter.WriteValue("null");
      }

      m_xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Serialize an object using a surrogate to define the serialization.
    /// </summary>
    /// <param name="value">.Net object.</param>
    /// <param name="memberType">.NEt type.</param>
    /// <returns>True if the object was serialized using the surrogate mechanism.</returns>
    bool WriteObjectBySurrogate(object value, Type memberType)
    {
      // Receives the selector that actually supplied the surrogate, which can differ from
      // m_surrogateSelector when selectors are chained; its type is recorded below.
      ISurrogateSelector surrogateSelector = null;

      // verify there is a surrogate selector to use
      if (m_surrogateSelector != null)
      {
        // determine if there is a surrogate for the type
        ISerializationSurrogate surrogate = m_surrogateSelector.GetSurrogate(memberType, m_streamingContext, out surrogateSelector);

        if (surrogate != null)          
        {
          FormatterConverter converter = new FormatterConverter();
          SerializationInfo info = new SerializationInfo(memberType, converter);
          // The surrogate fills the SerializationInfo and may change its target type through
          // SetType, which WriteSerializationTypeRef detects.
          surrogate.GetObjectData(value, info, m_streamingContext);

          WriteSerializationTypeRef(memberType, info);
          // All three type attributes are written before WriteSerializationInfo adds child
          // elements, because the writer only accepts attributes while the start tag is open.
          WriteTypeRefAttribute(surrogate.GetType(), "SerializationSurrogateTypeRef");
          WriteTypeRefAttribute(surrogateSelector.GetType(), "SurrogateSelectorTypeRef");
          WriteSerializationInfo(info);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Serialize the object by using the ISerializable mechanism.
    /// </summary>
    /// <param name="value">.Net object.</param>
    /// <param name="memberType">.Net type.</param>
    /// <returns>True if the object was serialized via the ISerializable mechanism, false otherwise.</returns>
    bool WriteObjectByISerializable(object value, Type memberType)
    {
      // determine if the object is serializable via the ISerializable interface
      if (value is ISerializable)
      {
        FormatterConverter converter = new FormatterConverter();
        // The SerializationInfo starts with memberType as its target; GetObjectData can change
        // that, and WriteSerializationTypeRef then records the change.
        SerializationInfo info = new SerializationInfo(memberType, converter);
        ((ISerializable)value).GetObjectData(info, m_streamingContext);

        WriteSerializationTypeRef(memberType, info);
        // ReadObjectByISerializable takes the constructor path only when this attribute is present
        // and reads true.
        m_xmlWriter.WriteAttributeString("ISerializable", "true");
        WriteSerializationInfo(info);
        return true;
      }
      return false;
    }
    #endregion

    #region Support Write Functions for above functions
    /// <summary>
    /// Support function to write an integer value out.
    /// </summary>
    /// <typeparam name="T">.Net integer type.</typeparam>
    /// <param name="value">Value to write.</param>
    /// <param name="name">Name of the value.</param>
    private void WriteIntegerType<T>(T value, string name)
    {
      m_xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
      // GetType on the boxed argument gives the exact primitive type, for example System.Int16 for
      // a short, so ReadMember picks the matching Convert call; Boolean and Decimal use this
      // helper too.
      WriteTypeRefAttribute(value.GetType());
      // Integer text has no fractional part, so 42 is written as 42 and parsed back by the
      // matching Convert method.
      m_xmlWriter.WriteValue(value.ToString());
      m_xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Support function to write a floating point value out.
    /// </summary>
    /// <typeparam name="T">.NEt floating point value to write.</typeparam>
    /// <param name="value">Value to write.</param>
    /// <param name="bits">Array of bytes representing the floating point value.</param>
    /// <param name="name">Name of the value.</param>
    private void WriteNonIntegerType<T>(T value, byte[] bits, string name)
    {
      m_xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
      WriteTypeRefAttribute(value.GetType());
      // StringValue is for people reading the XML; ReadMember rebuilds the number only from the
      // bytes. Those go through WriteArray rather than WriteByteArray, so each byte becomes a
      // Bytes_element child under one Bytes element, which ReadMember reads as the first child
      // node.
      m_xmlWriter.WriteAttributeString("StringValue", value.ToString());
      // write the bits individually so the value can be restored exactly
      WriteArray(bits, "Bytes", typeof(byte));
      m_xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Support function that determine the serialization type of an object and writes
    /// a type reference that represents it.  This is typically only needed if we are serializing
    /// an object that is different than the member type.
    /// </summary>
    /// <param name="memberType">.Net member type.</param>
    /// <param name="serializationInfo">Serialization info vector.</param>
    private void WriteSerializationTypeRef(Type memberType, SerializationInfo serializationInfo)
    {
      // get the type that will be serialized since it might be different then the member type it's represented by
      Type serializationType = null;

      // verify there is a binder to use
      if (m_binder != null)
      {
        // The binder maps the names recorded in the SerializationInfo back to a Type; for an
        // ISerializable whose GetObjectData called SetType with a helper type, this yields the
        // helper type.
        serializationType = m_binder.BindToType(serializationInfo.AssemblyName, serializationInfo.FullTypeName);
      }
      else
      {
        TypeName tempName = new TypeName(serializationInfo.AssemblyName, serializationInfo.FullTypeName);
        // Without a binder, the TypeName helper combines the assembly and type names into one
        // string for Type.GetType.
        serializationType = Type.GetType( tempName.FullyQualifiedTypeName);
      }

      // is yes, serialize it
      if (serializationType != memberType)
      {
        // Written only when the types differ, so the common case adds no attribute; when reading,
        // GetDeserializableType swaps the member type if it finds this attribute.
        WriteTypeRefAttribute(serializationType, "SerializationTypeRef");
      }
    }

    /// <summary>
    /// Support function to write serialized data out to the stream.
    /// </summary>
    /// <param name="serializationInfo">Serialization info vector.</param>
    private void WriteSerializationInfo(SerializationInfo serializationInfo)
    {
      // loop over each element that was passed and write it into the output
      SerializationInfoEnumerator infoEnum = serializationInfo.GetEnumerator();
      while( infoEnum.MoveNext() )
      {
        SerializationEntry element = infoEnum.Current;
        // Entries come out in the order they were added, and each goes through WriteMember, so
        // nested objects, arrays and shared references are handled like any other member.
        WriteMember(element.Name, element.Value);
      }
    }

    /// <summary>
    /// Get a unique id reference that represents the type specified.
    /// </summary>
    /// <param name="type">.Net object type.</param>
    /// <returns></returns>
    private long WriteTypeRefAttribute(Type type)
    {
      return WriteTypeRefAttribute(type, "TypeRef");
    }

    /// <summary>
    /// Get a unique id reference that represents the type specified using
    /// the specified attribute name.
    /// </summary>
    /// <param name="type">Type to get the reference value for.</param>
    /// <param name="attribName">Xml attribute name to use.</param>
    /// <returns>Unique id reference to the type.</returns>
    private long WriteTypeRefAttribute(Type type, string attribName)
    {
      // get the type reference id and write it out as an attribute
      long refId = m_typeManager.GetTypeId(type);
      // The id comes from the same type manager that WriteTypeRefTable lists at the end, so each
      // id written here has a matching table entry that ReadMember can find.
      m_xmlWriter.WriteAttributeString(attribName, refId.ToString());

      return refId;
    }

    /// <summary>
    /// Create an element that represents the references table for the object graph.
    /// </summary>
    private void WriteTypeRefTable()
    {
      m_xmlWriter.WriteStartElement("TypeReferences");

      // Each id-to-type pair becomes a Type element with a TypeRef attribute and the
      // assembly-qualified name as text, which is the shape ReadTypeRefTable parses.
      foreach (KeyValuePair<long, Type> entry in m_typeManager)
      {
        m_xmlWriter.WriteStartElement("Type");
        m_xmlWriter.WriteAttributeString("TypeRef", entry.Key.ToString());

        Type t = entry.Value;
        // The assembly-qualified name includes assembly version and culture, so reading needs a
        // binder or Type.GetType that can resolve that exact name.
        m_xmlWriter.WriteValue(t.AssemblyQualifiedName);
        m_xmlWriter.WriteEndElement();
      }

      m_xmlWriter.WriteEndElement();
    }
    #endregion

    #region Xml Helper Functions used by Deserialize function.

    /// <summary>
    /// Process the Xml Node passed in based on the type listed for the 
    /// node in the object reference table.
    /// </summary>
    /// <param name="node">Xml node.</param>
    /// <returns>.Net object represented by the xml node.</returns>
    private object ReadMember(XmlNode node)
    {
      // get the type reference attribute and read the member
      XmlAttribute attrib = node.Attributes["TypeRef"];
      if (attrib != null)
      {
        // The attribute text must parse as a 64-bit integer or Convert.ToInt64 throws
        // FormatException; an id the table did not register is reported by the exception below.
        Type memberType = m_typeManager.GetType(Convert.ToInt64(attrib.Value));
        if (memberType != null)
        {
          // The type comes only from the table, so the element's name plays no part in choosing
          // how the node is read.
          return ReadMember(node, memberType);
        }
        else
        {
          throw new SerializationException("TypeRef value on node " + node.Name + " does not exist in the TypeRefence table");
        }
      }
      else
      {
        throw new SerializationException("Missing 'TypeRef' attribute on node " + node.Name);
      }
    }
    
    /// <summary>
    /// Process the Xml Node based on it's expected member type.  This function determines
    /// the actual object type by expecting there to be a TypeRef attribute on the node and
    /// then using the typemanager object to lookup the actual type.  Not all nodes have
    /// the TypeRefAttribute so this function needs to determine this and act accordingly.  Currently
    /// nodes such as Object will ultimately call this function to determine the actual type
    /// and be processed correctly.
    /// </summary>
    /// <param name="node">Xml node to process.</param>
    /// <param name="memberType">.Net type that the this node should represent.</param>
    /// <returns>.Net object.</returns>
    private object ReadMember(XmlNode node, Type memberType)
    {
      object obj = null;
      
      // handle all the integer value type
      if (memberType == typeof(Boolean))	// System.Boolean
      {
        // Branch order mirrors WriteMember; each primitive branch parses InnerText and throws
        // FormatException or OverflowException on bad or out-of-range text.
        obj = Convert.ToBoolean(node.InnerText);
      }
      else if (memberType == typeof(Byte)) // System.Byte
      {
        obj = Convert.ToByte(node.InnerText);
      }
      else if (memberType == typeof(SByte))	// System.SByte	
      {
        obj = Convert.ToSByte(node.InnerText);
      }
      else if (memberType == typeof(Char))	// System.Char	
      {
        // Reverses WriteChar: a stored code of 65 is cast back to 'A'.
        obj = (char)Convert.ToInt32(node.InnerText);
      }
      else if (memberType == typeof(UInt16))	// System.UInt16	
      {
        obj = Convert.ToUInt16(node.InnerText);
      }
      else if (memberType == typeof(Int16))	// System.Int16	
      {
        obj = Convert.ToInt16(node.InnerText);
      }
      else if (memberType == typeof(UInt32))	// System.UInt32
      {
        obj = Convert.ToUInt32(node.InnerText);
      }
      else if (memberType == typeof(Int32))	// System.Int32
      {
        obj = Convert.ToInt32(node.InnerText);
      }
      else if (memberType == typeof(UInt64))	// System.UInt64	
      {
        obj = Convert.ToUInt64(node.InnerText);
      }
      else if (memberType == typeof(Int64))	// System.Int64	
      {
        obj = Convert.ToInt64(node.InnerText);
      }
      else if (memberType == typeof(Single))	// System.Single	
      {
        // the value is stored as its individual bits so that it
        // round-trips exactly; read the bits back to rebuild it.
        byte[] bytes = (byte[])ReadArray(node.ChildNodes[0], typeof(byte[]));
        // XmlDocument does not keep indentation whitespace as nodes by default, so ChildNodes[0]
        // is the Bytes element; BitConverter reads four bytes from offset 0.
        obj = BitConverter.ToSingle(bytes, 0);
      }
      else if (memberType == typeof(Double))	// System.Double	
      {
        // same bitwise storage as the single precision value above
        byte[] bytes = (byte[])ReadArray(node.ChildNodes[0], typeof(byte[]));
        obj = BitConverter.ToDouble(bytes, 0);
      }
      else if (memberType == typeof(Decimal))	// System.Decimal	
      {
        obj = Convert.ToDecimal(node.InnerText);
      }
      else if (memberType == typeof(String))	// System.String			
      {
        // An empty string comes back as an empty string because the element exists with no text.
        obj = node.InnerText;
      }
      else if (memberType == typeof(byte[]))// System.Byte[]
      {
        // byte[] is tested before the general array branch so that the Base64 form is recognised.
        obj = ReadByteArray(node, memberType);
      }
      else if ((memberType == typeof(Type)) ||
                (memberType.FullName == "System.RuntimeType"))	// System.RuntimeType,, System.RuntimeType is a anonymous object
      {
        obj = ReadType(node, memberType);
      }
      else if (memberType.IsArray)
      {
        obj = ReadArray(node, memberType);
      }
      else
      {
        // Everything else, including null references written as null, is resolved by ReadObject.
        obj = ReadObject(node, memberType);
      }

      return obj;
    }

    /// <summary>
    /// Reads an array of bytes out of the file.
    /// This function receptes any arrays that may have been
    /// written out with base64unencoded in memory again.  This
    /// mechanism was added to fix a perf bug, but it can be used
    /// to support any arrays of bytes.
    /// </summary>
    /// <param name="node">Xml node.</param>
    /// <param name="memberType">.Net type being deserialized.</param>
    /// <returns>.Net Array of bytes.</returns>
    private object ReadByteArray(XmlNode node, Type memberType)
    {
      XmlAttribute attrib = node.Attributes["Base64String"];
      // Convert.ToBoolean accepts True or False in any letter case; any other text throws
      // FormatException.
      if ((attrib != null) && (Convert.ToBoolean(attrib.InnerText) == true))
      {
        return Convert.FromBase64String(node.InnerText);
      }
      else
      {
        // Without the flag, the bytes are read as ordinary array items, which is also how the
        // Bytes child of a Single or Double is stored.
        return ReadArray(node, memberType);
      }
    }

    /// <summary>
    /// Read a type that was serialized by us or a legacy .Net type serialized
    /// by the Xml Serializer.
    /// </summary>
    /// <param name="node">Xml node.</param>
    /// <param name="memberType">.Net Type.</param>
    /// <returns>.Net type.</returns>
    private object ReadType(XmlNode node, Type memberType)
    {
      Type t = null;

      // this type might be either a normal xml type that is assemblyname:fulltypename
      // or the legacy format for the Xml Serializer -- FullTypeName, AssemblyName
      XmlNode typeNode = node.SelectSingleNode("./Data");
      if (typeNode != null)
      {
        XmlNode assemblyNode = node.SelectSingleNode("./AssemblyName");
        t = (m_binder != null) ? m_binder.BindToType(assemblyNode.InnerText, typeNode.InnerText) : Type.GetType(typeNode.InnerText + ", " + assemblyNode.InnerText);
      }
      else
      {
        TypeName typeName = new TypeName(node.InnerText);
        // In the current layout, the text is the assembly-qualified name written by WriteType;
        // TypeName splits it for the binder, while Type.GetType takes it whole.
        t = (m_binder != null) ? m_binder.BindToType(typeName.AssemblyName, typeName.FullTypeName) : Type.GetType(node.InnerText);
      }
      // Type.GetType returns null for an unknown name, so without a binder an unresolved type
      // becomes a null member.
      return t;
    }

    /// <summary>
    /// Read an array from the stream.
    /// </summary>
    /// <param name="node">Xml node.</param>
    /// <param name="memberType">.Net type.</param>
    /// <returns>.Net array.</returns>
    private object ReadArray(XmlNode node, Type memberType)
    {
      // Each child element is one item, and indentation whitespace is not kept as nodes, so the
      // count equals the number of items written. The Lengths attribute is present only for
      // multi-dimensional arrays; otherwise null is passed along with the count.
      int count = node.ChildNodes.Count;

      // create the array instance to return, with the length of each dimension
      // when it has more than one
      Array array = FormatterObjectManager.CreateArray(memberType.GetElementType(), node.Attributes["Lengths"]?.Value, count);

      // process the list of object in the array
      for (int i = 0; i < count; i++)
      {
        // Items are read through the TypeRef-based overload because each one can have its own
        // runtime type, such as an object[] holding an int and a string.
        object obj = ReadMember(node.ChildNodes[i]);

        // if the object is an object reference it's value will
        // be set after it has been deserialized so register the
        // array to fix it back up later
        if (obj is IObjectReference)
        {
          long objId = m_objectManager.GetObjectId(obj);
          // The slot stays unset for now; the manager records the array and index i so
          // FixupObjectGraph can fill it once the whole graph has been read.
          m_objectManager.RegisterObjectReferenceFixup(objId, array, i);
        }
        else
        {
          // i is the flat position, matching the order in which WriteArray enumerated the items.
          FormatterObjectManager.SetArrayValue(array, obj, i);
        }
      }

      return array;
    }

    /// <summary>
    /// Read objects serialized in the stream using either serializable or serializable & ISerializable.
    /// </summary>
    /// <param name="node">Xml node that represents the serialized object.</param>
    /// <param name="memberType">.Net object type.</param>
    /// <returns>.Net object instance.</returns>
    private object ReadObject(XmlNode node, Type memberType)
    {
      // Stays null for a null marker; otherwise it ends up as an object read earlier or a new one
      // built by one of three readers.
      object instance = null;

      // verify this object is not null
      if (node.InnerXml.ToLower() != "null")
      {
        // check if the object is a reference to another serialized object.  If so
        // there is nothing to do since the object manager will fixup the values.
        bool isReference = false;
        // ObjectId marks the first occurrence of an object and ObjectRef a repeat; a node with
        // neither gets -1 and is treated as a new object.
        long objectId = GetObjectId(node, out isReference);

        if (!isReference)
        {
          // before trying to read the values in this instance, check if
          // this is not the same type as the serialized object, if so
          // we need to change the type so that our processing will be correct.
          memberType = GetDeserializableType(node, memberType);

          // determine if this object was serialized using a surrogate
          instance = ReadObjectBySurrogate(objectId, node, memberType);

          // next determine if the object is serialized via the ISerializable interface
          // only run this if we didn't get the instance above
          if (instance == null)
          {
            // Same precedence as writing: surrogate, then ISerializable, then member-by-member.
            // IsSerializable is checked on the type possibly replaced through
            // SerializationTypeRef.
            if (memberType.IsSerializable)
            {
              instance = ReadObjectByISerializable(objectId, node, memberType);
              if (instance == null)
              {
                // Reached when the type does not implement ISerializable or the node lacks the
                // ISerializable flag.
                instance = ReadObjectBySerializableAttribute(objectId, node, memberType);
              }
            }
            else
            {
              throw new SerializationException("Object type " + memberType.FullName + " is not marked as Serializable.");
            }
          }
        }
        else
        {
          // An ObjectRef resolves only to an object already registered earlier in document order,
          // such as the second sighting of a shared child, or an ancestor that registered itself
          // before reading its members.
          instance = m_objectManager.GetObject(objectId);

          // a reference to an object that has not been read yet (a forward
          // reference) is not supported.
          if (instance == null)
          {
            throw new System.NotImplementedException("A forward instance of an object was found.  This is currently not supported in the Xml Formatter.");
          }
        }
      }

      return instance;
    }

    /// <summary>
    /// Read an object that was serialized using a serialization surrogate.
    /// </summary>
    /// <param name="objectId">Object reference number.</param>
    /// <param name="node">Xml node containing the data.</param>
    /// <param name="memberType">Object's .Net type.</param>
    /// <returns>.Net object from serialized data.</returns>
    private object ReadObjectBySurrogate(long objectId, XmlNode node, Type memberType)
    {
      object obj = null;

      // try to discover a surrogate associated with this object
      XmlAttribute surrogateAttrib = node.Attributes["SerializationSurrogateTypeRef"];
      // Without this attribute the object was not written by a surrogate, and the null result
      // tells ReadObject to try the next mechanism.
      if (surrogateAttrib != null)
      {
        Type surrogateType = m_typeManager.GetType(Convert.ToInt64(surrogateAttrib.Value));
        if (surrogateType != null)
        {
          // The surrogate comes from the formatter's current SurrogateSelector for memberType;
          // with no selector set this is null and the object falls through to the ISerializable or
          // member-by-member readers.
          ISerializationSurrogate surrogate = LoadSerializationSurrogate(memberType, surrogateType);
          if (surrogate != null)          
          {
            SerializationInfo info = ReadSerializationInfo(node, memberType);

            // this is the only way to get a 'safe' instance of the object to call GetObjectData
            // the helper function will create all data members and set them to default without calling
            // the class's constructor (which probably doesn't agree with us).
            obj = FormatterServices.GetUninitializedObject(memberType);
            // Registering under the id read from the node lets later ObjectRef nodes resolve to
            // this instance.
            m_objectManager.RegisterObject(obj, objectId);
            m_objectManager.FireOnDeserializingEvent(obj);

            // fire off the call to let the object refresh itself
            object existingInstance = surrogate.SetObjectData(obj, info, m_streamingContext, m_surrogateSelector);
            if (existingInstance != null)
            {
              obj = existingInstance;
              // A surrogate may return a different object; the manager is told, so later ObjectRef
              // lookups and the root lookup in Deserialize see the replacement.
              m_objectManager.ReplaceObject( existingInstance, objectId);
            }

            // fire the on deserialized event to anyone that cares
            m_objectManager.FireOnDeserializedEvent(obj);
          }
        }
        else
        {
          throw new SerializationException("SurrogateSelectorTypeRef value on node " + node.Name + " does not exist in the TypeRefence table");
        }
      }
      return obj;
    }

    /// <summary>
    /// Read an object that was serialized using the ISerializable interface.
    /// </summary>
    /// <param name="objectId">Object reference number.</param>
    /// <param name="node">Xml node.</param>
    /// <param name="memberType">Object's .Net type.</param>
    /// <returns>.Net object from the serialized data.</returns>
    private object ReadObjectByISerializable(long objectId, XmlNode node, Type memberType)
    {
      object obj = null;

      // determine if the serialized object implements ISerializable and process it if it does
      if (memberType.FindInterfaces(new TypeFilter(this.InterfaceFilter), typeof(ISerializable)).Length > 0)
      {
        // FindInterfaces with InterfaceFilter returns the interfaces equal to ISerializable, so a
        // non-empty result means the type implements it; the node must also carry ISerializable
        // set to true, compared without regard to case.
        XmlAttribute attrib = node.Attributes["ISerializable"];
        if (attrib != null && attrib.Value.ToLower() == "true")
        {
          // I must provide the SerializationInfo and StreamingContext.
          ConstructorInfo serializablector =
            memberType.GetConstructor(
            BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
            null,
            new Type[] { typeof(SerializationInfo), typeof(StreamingContext) },
            null);

          // The search includes non-public constructors, because the SerializationInfo and
          // StreamingContext constructor is often protected or private.
          if (serializablector != null)
          {
            // The info is built from the node's child elements before the instance exists.
            SerializationInfo info = ReadSerializationInfo(node, memberType);

            // this is the only way to get a 'safe' instance of the object to call GetObjectData
            // the helper function will create all data members and set them to default without calling
            // the class's constructor (which probably doesn't agree with us).
            obj = FormatterServices.GetUninitializedObject(memberType);
            m_objectManager.RegisterObject(obj, objectId);
            m_objectManager.FireOnDeserializingEvent(obj);

            // Invoking a ConstructorInfo with a target runs the constructor on that existing
            // uninitialized instance instead of allocating a new one, so the registered object is
            // the one that gets filled.
            serializablector.Invoke(obj, new object[] { info, m_streamingContext });

            // fire the on deserialized event to anyone that cares
            m_objectManager.FireOnDeserializedEvent(obj);
          }
          else
          {
            throw new SerializationException("Unable to find the ISerializable constructor for type " + memberType.AssemblyQualifiedName);
          }
        }
      }
      return obj;
    }

    /// <summary>
    /// Read an object that was serialized in the file using public and private members.
    /// </summary>
    /// <param name="objectId">Object's reference number.</param>
    /// <param name="node">Xml node that represents the object.</param>
    /// <param name="memberType">.Net type of the object.</param>
    /// <returns>.Net object from the serialized data.</returns>
    private object ReadObjectBySerializableAttribute(long objectId, XmlNode node, Type memberType)
    {
      // this is the only way to get a 'safe' instance of the object to call GetObjectData
      // the helper function will create all data members and set them to default without calling
      // the class's constructor (which probably doesn't agree with us).
      object obj = FormatterServices.GetUninitializedObject(memberType);
      // Registration happens before any child is read, so a member that points back to this
      // object, directly or through a descendant, resolves to this instance via its ObjectRef.
      m_objectManager.RegisterObject(obj, objectId);
      m_objectManager.FireOnDeserializingEvent(obj);

      // read the members of the object from the xml stream
      Dictionary<string,object> dataMap = new Dictionary<string,object>();
      foreach( XmlNode n in node.ChildNodes )
      {
        object data = ReadMember(n);
        // Keys are element names as stored, still XML-encoded; a repeated element name makes
        // Dictionary.Add throw ArgumentException.
        dataMap.Add(n.Name, data);
      }

      // get the list of members to serialize and verify that our expected data
      // is in the xml node.  If the data is an object reference, register it
      // with the object manager so it is fixed up later.
      MemberInfo[] mi = FormatterServices.GetSerializableMembers(memberType);
      int memberCount = mi.Length;
      object[] memberValues = new object[memberCount];
      for (int i=0; i<memberCount; i++)
      {
        MemberInfo oneItem = mi[i];
        // Encoding the member name here matches the encoded keys, so a field named my field is
        // found under my_x0020_field.
        string memberName = XmlConvert.EncodeName(oneItem.Name);

        // verify there is data for the member and set it in the array of values
        // to set in the object.
        if (dataMap.ContainsKey(memberName))
        {
          object data = dataMap[memberName];
          // Members with no element or a null value leave memberValues[i] null; elements whose
          // names match no serializable member are ignored.
          if (data != null)
          {
            if (data is IObjectReference)
            {
              long objId = m_objectManager.GetObjectId(data);
              // The fixup is keyed by this object's id and the MemberInfo, so the real value is
              // assigned to that member when FixupObjectGraph runs.
              m_objectManager.RegisterObjectReferenceFixup(objId, objectId,oneItem);
              memberValues[i] = null;
            }
            else
            {
              memberValues[i] = data;
            }
          }
        }
      }

      // FormatterServices.PopulateObjectMembers doesn't do any translation of data values to member types
      // so it would either crash or cause data corruption.  ConvertData members does the conversion so things
      // are always valid when we exit the function.
      ConvertDataTypes(obj, mi, memberValues);

      // fill in the members of the object and fire the event to anyone who cares
      obj = FormatterServices.PopulateObjectMembers(obj, mi, memberValues);
      // Members waiting on IObjectReference fixups still hold their default value when this event
      // fires, since fixups run later in Deserialize.
      m_objectManager.FireOnDeserializedEvent(obj);

      return obj;
    }

    /// <summary>
    /// Pegasus added function to correct values in the stream that didn't match the
    /// member data types.
    /// </summary>
    /// <param name="target">Object tha is being deserialized.</param>
    /// <param name="members">Classes member list.</param>
    /// <param name="data">Array of member values.</param>
    private void ConvertDataTypes(object target, MemberInfo[] members, object[] data)
    {
      for (int i = 0; i < members.Length; i++)
      {
        MemberInfo mi = members[i];
        // Only non-null boxed value types are candidates; reference values, strings included, pass
        // through unchanged.
        if ((mi != null) && (data[i] != null) && (data[i] is ValueType))
        {
          Type datatype = null;
          // Fields and properties keep their declared type in different members, so each kind is
          // read separately; any other member kind leaves datatype null and the value untouched.
          if (mi.MemberType == MemberTypes.Field)
          {
            FieldInfo fi = mi as FieldInfo;
            if (fi != null)
            {
              datatype = fi.FieldType;
            }
          }
          else if (mi.MemberType == MemberTypes.Property)
          {
            PropertyInfo pi = mi as PropertyInfo;
            if (pi != null)
            {
              datatype = pi.PropertyType;
            }
          }

          // Example: a member now declared long whose stored TypeRef is Int32 arrives as a boxed
          // int 42, and the conversion turns it into a boxed long 42 so PopulateObjectMembers can
          // assign it.
          if ((datatype != null) && (data[i].GetType() != datatype))
          {
            try
            {
              if (this.DeserializationTypeConverter != null)
              {
                // A supplied converter replaces the default completely, so it must handle every
                // conversion the stored data needs.
                data[i] = DeserializationTypeConverter.Convert(data[i], datatype);
              }
              else
              {
                // Convert.ChangeType needs IConvertible values and throws on impossible or
                // overflowing conversions, such as 300 into a byte; the empty catch below keeps
                // the original value when any conversion fails.
                data[i] = Convert.ChangeType(data[i], datatype);
              }
            }
            catch { }
          }
        }
      }
    }

    /// <summary>
    /// Delegate function used for GetInterfaceFilter().  Returns true
    /// if the type passed in is the same as the one specified.
    /// </summary>
    /// <param name="type">Type that is being tested.</param>
    /// <param name="criteria">Other type.</param>
    /// <returns>True if both types are equal, false otherwise.</returns>
    public bool InterfaceFilter(Type type, object criteria)
    {
      // Type.FindInterfaces calls this once per implemented interface, with ISerializable as the
      // criteria.
      return type.Equals(criteria);
    }

    /// <summary>
    /// Create a serialization info vector from the serialized data in the object.
    /// </summary>
    /// <param name="node">Xml node</param>
    /// <param name="memberType">Object's type.</param>
    /// <returns>.Net serialization info vector.</returns>
    private SerializationInfo ReadSerializationInfo(XmlNode node, Type memberType)
    {
      // create a SerializationInfo vector from the data in the stream
      SerializationInfo serializationInfo = new SerializationInfo(memberType, new FormatterConverter());
      // Each child becomes one entry read through its own TypeRef; AddValue throws
      // SerializationException if two children decode to the same name.
      foreach (XmlNode n in node.ChildNodes)
      {
        // unfortunatly the Xml protocol does not allow spaces or '%' characters in the 
        // tags we saved our fields out as.  Since the .net serialize runtime is looking
        // for the original name we need to read it back and 'decode' it (we encoded it
        // before placing it into the stream as the field's name in the node).
        object data = ReadMember(n);
        serializationInfo.AddValue(XmlConvert.DecodeName(n.Name), data);
      }

      return serializationInfo;
    }

    /// <summary>
    /// Reads the object reference table out of the node during deserialization.
    /// This is used to map type to references in the stream.
    /// </summary>
    /// <param name="tableNode">Type reference table node.</param>
    private void ReadTypeRefTable(XmlNode tableNode)
    {
      // read each type entry in the table
      foreach (XmlNode node in tableNode.ChildNodes)
      {
        // Child elements with other names, and nodes that are not elements, are skipped.
        if (node.Name == "Type")
        {
          // first get the type reference id
          XmlAttribute attrib = node.Attributes["TypeRef"];
          if (attrib != null)
          {
            // get the type reference id and the name for the type it represents
            // then resolve the type using the type binder if it exists.
            long refId = Convert.ToInt64(attrib.Value);
            // The text is the assembly-qualified name that WriteTypeRefTable wrote.
            string name = node.InnerText;

            // resolve the data retrieved into a .Net type to be used for
            // deserialization
            Type t = null;
            if (m_binder != null)
            {
              // move to the type name class to get this right
              TypeName tn = new TypeName(name);
              // The binder receives the full assembly name and the type name separately, as split
              // by TypeName.
              t = m_binder.BindToType(tn.FullyQualifiedAssemblyName, tn.FullTypeName);
            }
            else
            {
              // Type.GetType takes the assembly-qualified name whole and returns null when the
              // type or its assembly cannot be found, which leads to the exception below.
              t = Type.GetType(name);
            }

            // if we were able to get the type then register it in the types table
            if (t != null)
            {
              // Ties the id from the file to the resolved type, so ReadMember,
              // ReadObjectBySurrogate and GetDeserializableType can look up TypeRef values.
              m_typeManager.RegisterType(t, refId);
            }
            else
            {
              // Unresolvable types raise XmlException, while the other table errors raise
              // SerializationException.
              throw new XmlException("Unknown Type " + name + " in the type references table.");
            }
          }
          else
          {
            throw new SerializationException("TypeRef attribute missing from <Type> tag");
          }
        }
      }
    }

    /// <summary>
    /// Load a SerializationSurrogate using the .Net provided functions to create a
    /// handler object.
    /// </summary>
    /// <param name="memberType">.Net type being deserialized.</param>
    /// <param name="surrogateType">.Net type of the surrogate.</param>
    /// <returns>Surrogate handler object.</returns>
    private ISerializationSurrogate LoadSerializationSurrogate(Type memberType, Type surrogateType)
    {
      ISurrogateSelector surrogateSelector = null;

      // get the surrogate via normal .Net mechanism
      ISerializationSurrogate surrogate = null;
      if (m_surrogateSelector != null)
      {
        // GetSurrogate's signature requires the out selector; the surrogate chosen depends only on
        // memberType and the current context.
        surrogate = m_surrogateSelector.GetSurrogate(memberType, m_streamingContext, out surrogateSelector);
      }

      return surrogate;
    }

    /// <summary>
    /// Read the object id from an object's Xml node.
    /// </summary>
    /// <param name="node">Xml node.</param>
    /// <param name="isReference">output to signal if the background object is a reference or a new object.</param>
    /// <returns>The object's reference id.</returns>
    private long GetObjectId(XmlNode node, out bool isReference)
    {
      // -1 marks a node with neither attribute, and that value is still used as the id when the
      // object is registered.
      long objectId = -1;
      isReference = false;

      // ObjectId is checked first, so a node carrying both attributes is treated as a new object.
      XmlAttribute attrib = node.Attributes["ObjectId"];
      if (attrib != null)
      {
        objectId = Convert.ToInt64(attrib.Value);
      }
      else
      {
        attrib = node.Attributes["ObjectRef"];
        if (attrib != null)
        {
          objectId = Convert.ToInt64(attrib.Value);
          isReference = true;
        }
      }

      return objectId;
    }

    /// <summary>
    /// Determine if the type was serialized as something other than the member type; this can
    /// happen using surrogates or ISerilizable via SerilizationInfo.
    /// </summary>
    /// <param name="node">Xml node.</param>
    /// <param name="memberType">.Net member type.</param>
    /// <returns>.Net object type.</returns>
    private Type GetDeserializableType(XmlNode node, Type memberType)
    {
      XmlAttribute serAttrib = node.Attributes["SerializationTypeRef"];
      // Present only when WriteSerializationTypeRef found the SerializationInfo naming a different
      // type; the returned type then decides which reader and constructor are used.
      if (serAttrib != null)
      {
        // get the id reference to the type
        long typeId = Convert.ToInt64(serAttrib.Value);

        // try to find the type we need to reflect over in the file
        Type t = m_typeManager.GetType(typeId);
        if (t != null)
        {
          memberType = t;
        }
        else
        {
          throw new SerializationException("SerializationTypeRef value on node " + node.Name + " does not exist in the TypeRefence table");
        }
      }

      return memberType;
    }
    #endregion
  }
}
