using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using Pegasus.Diagnostics;

namespace Pegasus.Xml.Serialization
{
    /// <summary>
    /// Provides common puzzling-out each time something should be an object, and serialized.
    /// </summary>
    public static class XmlSerializationHelper
    {
        /// <summary>
        /// Given an object, peers into the heart of the object and produces an XML representation.
        /// </summary>
        /// <remarks>
        /// Caller is responsible for making sure that objectToSerialize is 'safe' to serialize.  
        /// Dependencies of objectToSerialize (read: other objects referred to or contained within it), are
        /// not handled by this code.
        /// </remarks>
        /// <param name="objectToSerialize">Thing to have its contents copied into XML.</param>
        /// <returns>The XML representation of the object.</returns>
        public static string ObjectToXml(object objectToSerialize)
        {
            ParamCode.AssertNotNull(objectToSerialize, "objectToSerialize");

            using (MemoryStream outputMemoryStream = new MemoryStream())
            {
                // The runtime type, not the declared type, decides the root element and members,
                // so subclasses serialize in full.
                XmlSerializer serializer = new XmlSerializer(objectToSerialize.GetType());
                serializer.Serialize(outputMemoryStream, objectToSerialize);
                outputMemoryStream.Flush();
                // GetBuffer can return spare capacity past the written data, so only the first
                // Position bytes are decoded.
                return Encoding.UTF8.GetString(outputMemoryStream.GetBuffer(), 0, (int)outputMemoryStream.Position);
            }
        }

        /// <summary>
        /// Given an XML-ized representation of the object, make a new instance and fill it in with the XML output.
        /// </summary>
        /// <typeparam name="T">Type to be returned at end of method.</typeparam>
        /// <param name="xml">A serialized object of type T.</param>
        /// <returns>A filled-in instance of type T.</returns>
        public static T XmlToObject<T>(string xml)
        {
            ParamCode.AssertNotEmpty(xml, "xml");

            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                XmlReaderSettings settings = new XmlReaderSettings();
                // Prohibiting DTDs and clearing the resolver keep the input from pulling in
                // external entities or files; a document with a DTD throws instead.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(memoryStream, settings))
                {
                    // XmlSerializer throws InvalidOperationException when the XML does not match
                    // T.
                    return (T)serializer.Deserialize(reader);
                }
            } //end using(memoryStream)
        } //end method: XmlToObject<T>( xml )

    } // end class: XmlSerializationHelper
} // end namespace
