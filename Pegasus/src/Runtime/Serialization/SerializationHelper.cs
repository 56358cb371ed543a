using System;
using System.IO;
using System.Text;

using Pegasus.Runtime.Serialization.Formatters.Xml;

namespace Pegasus.Runtime.Serialization
{
    /// <summary>
    /// Turns an object into XML that carries its types, and back, through XmlFormatter2.
    /// </summary>
    public static class SerializationHelper
    {
        /// <summary>
        /// Serialize an object graph to an XML string.
        /// </summary>
        /// <param name="obj">The object to serialize</param>
        public static string ObjectToXml(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new XmlFormatter2().Serialize(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Read an object graph back from the XML string made by ObjectToXml.
        /// </summary>
        /// <param name="xml">The XML string</param>
        public static object XmlToObject(string xml)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                return new XmlFormatter2().Deserialize(stream);
            }
        }
    }
}
