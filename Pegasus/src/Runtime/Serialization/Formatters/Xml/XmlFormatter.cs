/*
 * Writes an object graph to a stream as XML and rebuilds it from such XML by reflecting over
 * fields. Serialize wraps the graph in a root element named ObjectGraph, and WriteMember picks a
 * writer by each value's runtime type: primitive or DateTime, array, other struct, or class or
 * string. Each writer emits one element named after the member, with a Type attribute holding the
 * assembly-qualified type name, and recurses through WriteMember for its contents. Deserialize
 * loads the document and ReadMember walks it the same way, choosing a reader from the Type
 * attribute. m_parents is instance state reset by every Serialize call, so one instance must not
 * serialize on two threads at once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Reflection.Emit;
using log4net;
using System.Globalization;

namespace Pegasus.Runtime.Serialization.Formatters.Xml
{
    /// <summary>
    /// Custom xml formatter for noraml serialization.
    /// </summary>
    [Obsolete("Use the XmlFormatter2 class in place of this class")]
    public class XmlFormatter : IFormatter
    {
        /// <summary>
        /// Serialize records each failure here before rethrowing it to the caller.
        /// </summary>
        public static ILog s_logger = LogManager.GetLogger(typeof(XmlFormatter));

        /// <summary>
        /// The objects whose members are being written, outermost first; this format holds no
        /// references, so a graph that leads back to one of them (a cycle) cannot be written.
        /// </summary>
        private List<object> m_parents = new List<object>();

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFormatter"/> class.
        /// </summary>
        public XmlFormatter() : base()
        {

        }

        #region IFormatter Members

        /// <summary>
        /// Gets or sets the binder.
        /// </summary>
        /// <value>The binder.</value>
        public SerializationBinder Binder
        {
            // Each accessor of the three IFormatter properties throws, so setting a binder,
            // context or surrogate selector on this formatter fails; serialization itself never
            // reads them.
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>The context.</value>
        public StreamingContext Context
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Gets or sets the surrogate selector.
        /// </summary>
        /// <value>The surrogate selector.</value>
        public ISurrogateSelector SurrogateSelector
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Serializes the specified serialization stream.
        /// </summary>
        /// <param name="serializationStream">The serialization stream.</param>
        /// <param name="graph">The graph.</param>
        public void Serialize(Stream serializationStream, object graph)
        {
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            // Document conformance allows exactly one root element, which is the ObjectGraph
            // element written below.
            xmlSettings.ConformanceLevel = ConformanceLevel.Document;
            xmlSettings.Encoding = Encoding.UTF8;
            xmlSettings.Indent = true;
            // With no declaration written, the root element is the document's only child node,
            // which is what Deserialize searches.
            xmlSettings.OmitXmlDeclaration = true;
            // Line breaks inside text are written as character references, so a "\r\n" in a string
            // comes back as "\r\n" instead of being normalized to "\n" when the XML is loaded.
            xmlSettings.NewLineHandling = NewLineHandling.Entitize;

            XmlWriter xmlWriter = XmlWriter.Create(serializationStream, xmlSettings);
            // An earlier call that threw part way leaves objects in m_parents, and stale entries
            // would be taken for ancestors of this graph.
            m_parents.Clear();

            try
            {
                xmlWriter.WriteStartDocument();
                // Deserialize looks for a root element with exactly this name.
                this.WriteMember(xmlWriter, "ObjectGraph", graph);
                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
            }
            catch (Exception e)
            {
                s_logger.Error("Serialize failed", e);
                // The bare throw keeps the original stack trace.
                throw;
            }
            finally
            {
                // CloseOutput is left at its default of false, so closing the writer leaves the
                // caller's stream open.
                xmlWriter.Close();
            }
        }

        /// <summary>
        /// Deserializes the specified serialization stream.
        /// </summary>
        /// <param name="serializationStream">The serialization stream.</param>
        /// <returns></returns>
        public object Deserialize(Stream serializationStream)
        {
            //Create a new XmlDocument
            XmlDocument xmlDoc = new XmlDocument();
            // Without a resolver, loading fetches no external DTDs or entities named in the
            // document.
            xmlDoc.XmlResolver = null;

            //Load the Xml document from the serialization stream
            xmlDoc.Load(serializationStream);

            // Returns null when the document's root is not named ObjectGraph.
            foreach (XmlNode node in xmlDoc.ChildNodes)
            {
                if (node.Name == "ObjectGraph")
                {
                    return ReadMember(node);
                }
            }

            return null;
        }

        #endregion

        #region Write Methods

        /// <summary>
        /// Writes the member.
        /// </summary>
        /// <param name="xmlWriter">The XML writer.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="data">The data.</param>
        private void WriteMember(XmlWriter xmlWriter, string memberName, object data)
        {
            // Null is written as an object-typed element containing the text NULL, which
            // ReadObjectRef turns back into null.
            if (data == null)
            {
                WriteObjectRef(xmlWriter, data, memberName, typeof(object));
                return;
            }

            // The runtime type decides the branch, not the declared type: a field declared object
            // holding 5 is written as an Int32 element and read back as a boxed Int32.
            Type memberType = data.GetType();
            if ((memberType == typeof(Boolean)) || (memberType == typeof(Char)) ||
                (memberType == typeof(SByte)) || (memberType == typeof(Byte)) ||
                (memberType == typeof(Int16)) || (memberType == typeof(UInt16)) ||
                (memberType == typeof(Int32)) || (memberType == typeof(UInt32)) ||
                (memberType == typeof(Int64)) || (memberType == typeof(UInt64)) ||
                (memberType == typeof(Single)) || (memberType == typeof(Double)) ||
                (memberType == typeof(Decimal)))
            {
                WriteBasicType(xmlWriter, data, memberName);
            }
            else if (memberType == typeof(DateTime))
            {
                // Passes the value on typed as DateTime so WriteBasicType writes it in round-trip
                // form.
                WriteBasicType(xmlWriter, Convert.ToDateTime(data, CultureInfo.InvariantCulture), memberName);
            }
            else if (memberType.IsArray)
            {
                WriteArray(xmlWriter, data, memberName, memberType);
            }
            else if (memberType.IsValueType)
            {
                // Structs other than those above are written field by field; an enum is such a
                // struct, written as its single instance field.
                WriteValueType(xmlWriter, data, memberName, memberType);
            }
            else
            {
                // Strings are not value types, so they land here together with classes.
                WriteObjectRef(xmlWriter, data, memberName, memberType);
            }

            return;
        }

        /// <summary>
        /// Writes the base i types.
        /// </summary>
        /// <param name="val">The val.</param>
        private void WriteBasicType(XmlWriter xmlWriter, object val, string name)
        {
            // EncodeName turns names that are not valid XML, such as a compiler-generated backing
            // field name, into legal element names; every reader encodes the name the same way to
            // find the element again.
            xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
            xmlWriter.WriteAttributeString("Type", val.GetType().AssemblyQualifiedName);
            if (val is Char)
            {
                // keeps a char of white space from being dropped when the document is loaded
                xmlWriter.WriteAttributeString("xml", "space", null, "preserve");
            }
            // a DateTime is written whole (fractions of a second and kind) in one form for every
            // culture, and a floating point value with all the digits that give it back exactly
            if (val is DateTime)
            {
                xmlWriter.WriteValue(((DateTime)val).ToString("o", CultureInfo.InvariantCulture));
            }
            else
            {
                // Other values use ToString(), e.g. true becomes "True", which Convert.ToBoolean
                // accepts on the way back.
                xmlWriter.WriteValue((val is Double || val is Single) ? ((IFormattable)val).ToString("R", null) : val.ToString());
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the array.
        /// </summary>
        /// <param name="obj">The Array.</param>
        private void WriteArray(XmlWriter xmlWriter, object obj, string name, Type memberType)
        {
            xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
            xmlWriter.WriteAttributeString("Type", memberType.AssemblyQualifiedName);

            Array array = (Array)obj;
            // an array of more than one dimension writes the length of each, so it is read back
            // with its rank
            if (array.Rank > 1)
            {
                xmlWriter.WriteAttributeString("Lengths", FormatterObjectManager.GetArrayLengths(array));
            }
            // Elements are visited in row-major order, so a 2 by 3 array writes six children
            // [0,0], [0,1], [0,2], [1,0] and so on; ReadArray gives each child its position in
            // that order.
            foreach (object elem in array)
            {
                // Each element reuses the array's member name, e.g. a member Items holding {1, 2}
                // becomes an Items element with two Items children, each with its own Type
                // attribute.
                this.WriteMember(xmlWriter, name, elem);
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the value type.
        /// </summary>
        /// <param name="obj">The obj.</param>
        private void WriteValueType(XmlWriter xmlWriter, object obj, string name, Type memberType)
        {
            xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
            xmlWriter.WriteAttributeString("Type", memberType.AssemblyQualifiedName);

            // All instance fields, public and private, are written in the order GetFields returns
            // them; GetObjectData fills data in that same order.
            FieldInfo[] fields = memberType.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            object[] data = FormatterServices.GetObjectData(obj, fields);
            int count = fields.Length;
            for (int i = 0; i < count; i++)
            {
                this.WriteMember(xmlWriter, fields[i].Name, data[i]);
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a class instance member by member, a string as its text, or null as the NULL
        /// marker; the element's Type is the runtime type passed in.
        /// </summary>
        private void WriteObjectRef(XmlWriter xmlWriter, object obj, string name, Type memberType)
        {
            xmlWriter.WriteStartElement(XmlConvert.EncodeName(name));
            xmlWriter.WriteAttributeString("Type", memberType.AssemblyQualifiedName);

            if (obj != null)
            {
                if (memberType != typeof(string))
                {
                    // Only ancestors are checked: an object reached twice through different fields
                    // is written twice in full and comes back as two separate instances.
                    if (m_parents.Exists(parent => Object.ReferenceEquals(parent, obj)))
                    {
                        throw new SerializationException("The object graph leads back to an object of type " + memberType.FullName + " that holds it; use XmlFormatter2 for a graph with cycles.");
                    }
                    m_parents.Add(obj);

                    // GetSerializableMembers throws SerializationException for a type not marked
                    // Serializable and leaves out NonSerialized fields, which therefore come back
                    // with default values.
                    MemberInfo[] members = FormatterServices.GetSerializableMembers(memberType);
                    object[] data = FormatterServices.GetObjectData(obj, members);
                    int count = members.Length;
                    for (int i = 0; i < count; i++)
                    {
                        this.WriteMember(xmlWriter, members[i].Name, data[i]);
                    }
                    // Popping after the members keeps the list equal to the chain of objects
                    // enclosing the element now being written.
                    m_parents.RemoveAt(m_parents.Count - 1);
                }
                else
                {
                    // keeps a string of white space only from being dropped when the document is loaded
                    xmlWriter.WriteAttributeString("xml", "space", null, "preserve");
                    xmlWriter.WriteValue((string)obj);
                }
            }
            else
            {
                // The marker is the element's entire content, which is how ReadObjectRef
                // recognizes it.
                xmlWriter.WriteValue("NULL");
            }

            xmlWriter.WriteEndElement();
        }
        #endregion

        #region Read Methods
        /// <summary>
        /// Rebuilds one element's value from its Type attribute alone; the element name is not
        /// checked here and only serves callers in picking which element to read.
        /// </summary>
        private object ReadMember(XmlNode node)
        {
            object obj = null;

            XmlAttribute typeAttribute = node.Attributes["Type"];
            if (typeAttribute == null)
            {
                throw new XmlException(string.Format("Missing 'Type' attribute on node {0}", node.Name));
            }

            string typeName = typeAttribute.Value;
            // Type.GetType resolves the assembly-qualified name the writers recorded, loading its
            // assembly if needed, and returns null rather than throwing when nothing matches.
            Type memberType = Type.GetType(typeName);

            if (memberType == null)
            {
                throw new XmlException(string.Format("Unknown 'Type' attribute {0} on node {1}", typeName, node.Name));
            }

            if (memberType == typeof(Boolean))
            {
                obj = Convert.ToBoolean(node.InnerText);
            }
            else if (memberType == typeof(Char))
            {
                obj = Convert.ToChar(node.InnerText);
            }
            else if (memberType == typeof(string))
            {
                // A string element is read here, before ReadObjectRef, so its text is returned as
                // is.
                obj = node.InnerText;
            }
            else if (memberType == typeof(SByte))
            {
                obj = Convert.ToSByte(node.InnerText);
            }
            else if (memberType == typeof(Byte))
            {
                obj = Convert.ToByte(node.InnerText);
            }
            else if (memberType == typeof(Int16))
            {
                obj = Convert.ToInt16(node.InnerText);
            }
            else if (memberType == typeof(UInt16))
            {
                obj = Convert.ToUInt16(node.InnerText);
            }
            else if (memberType == typeof(Int32))
            {
                obj = Convert.ToInt32(node.InnerText);
            }
            else if (memberType == typeof(UInt32))
            {
                obj = Convert.ToUInt32(node.InnerText);
            }
            else if (memberType == typeof(Int64))
            {
                obj = Convert.ToInt64(node.InnerText);
            }
            else if (memberType == typeof(UInt64))
            {
                obj = Convert.ToUInt64(node.InnerText);
            }
            else if (memberType == typeof(Single))
            {
                obj = Convert.ToSingle(node.InnerText);
            }
            else if (memberType == typeof(Double))
            {
                // Single and Double text comes from the "R" format, which holds enough digits for
                // the parse to give back the same value.
                obj = Convert.ToDouble(node.InnerText);
            }
            else if (memberType == typeof(decimal))
            {
                obj = Convert.ToDecimal(node.InnerText);
            }
            else if (memberType == typeof(DateTime))
            {
                // RoundtripKind keeps the Kind recorded by the "o" format, so a value written as
                // UTC comes back as UTC and a local value as local.
                obj = DateTime.Parse(node.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            else if (memberType.IsArray)
            {
                ReadArray(node, ref obj, memberType);
            }
            else if (memberType.IsValueType)
            {
                ReadValueType(node, ref obj, memberType);
            }
            else
            {
                ReadObjectRef(node, ref obj, memberType);
            }

            return obj;
        }

        private void ReadArray(XmlNode node, ref object theObject, Type memberType)
        {
            // Indentation whitespace is not loaded as nodes, so the child count equals the number
            // of elements written.
            int nodeCount = node.ChildNodes.Count;
            // A one-dimensional array has no Lengths attribute, so null and the child count are
            // passed.
            Array retVal = FormatterObjectManager.CreateArray(memberType.GetElementType(), node.Attributes["Lengths"]?.Value, nodeCount);

            for (int i = 0; i < nodeCount; i++)
            {
                FormatterObjectManager.SetArrayValue(retVal, ReadMember(node.ChildNodes[i]), i);
            }
            theObject = retVal;
        }

        private void ReadValueType(XmlNode node, ref object theObject, Type memberType)
        {
            // Created without running a constructor; fields without an element in the XML keep
            // their default values.
            theObject = FormatterServices.GetSafeUninitializedObject(memberType);

            FieldInfo[] fields = memberType.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            int fieldCount = fields.Length;
            object[] data = new object[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                string fieldName = fields[i].Name;
                // The first child element with the field's encoded name is used, so a field added
                // to the struct after the XML was written stays at its default.
                XmlNode fieldNode = node.SelectSingleNode(XmlConvert.EncodeName(fieldName));
                if (fieldNode != null)
                {
                    data[i] = ReadMember(fieldNode);
                }
            }

            theObject = FormatterServices.PopulateObjectMembers(theObject, fields, data);
        }

        private void ReadObjectRef(XmlNode node, ref object theObject, Type memberType)
        {
            // only a null object has the marker as its whole content; a member that holds null
            // or the text "NULL" writes it inside a child node
            if (node.InnerXml != "NULL")
            {
                if (memberType == typeof(string))
                {
                    theObject = node.InnerText;
                }
                else
                {
                    // No constructor runs, so field initializers and constructor logic are skipped
                    // and only members found in the XML get values.
                    theObject = FormatterServices.GetSafeUninitializedObject(memberType);
                    MemberInfo[] members = FormatterServices.GetSerializableMembers(memberType);
                    int fieldCount = members.Length;
                    object[] data = new object[fieldCount];
                    for (int i = 0; i < fieldCount; i++)
                    {
                        string fieldName = members[i].Name;
                        // Members come from GetSerializableMembers just as in WriteObjectRef, so
                        // each looks up the element written for it.
                        XmlNode fieldNode = node.SelectSingleNode(XmlConvert.EncodeName(fieldName));
                        if (fieldNode != null)
                        {
                            data[i] = this.ReadMember(fieldNode);
                        }
                    }
                    theObject = FormatterServices.PopulateObjectMembers(theObject, members, data);
                }
            }
            else
            {
                theObject = null;
            }
        }
        #endregion
    }
}
