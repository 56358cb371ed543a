using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Runtime.Serialization;
using Pegasus.Xml.Serialization;

namespace Pegasus.UnitTests.Xml.Serialization
{
    /// <summary>
    /// Object to XML and back in one call.
    /// </summary>
    [TestClass]
    public class XmlHelpersTest
    {
        public class Item
        {
            public string Name;
            public int Count;
        }

        [TestMethod]
        public void XmlSerializationHelperTest()
        {
            Item item = new Item();
            item.Name = "a<b>";
            item.Count = 3;

            Item result = XmlSerializationHelper.XmlToObject<Item>(XmlSerializationHelper.ObjectToXml(item));

            Assert.AreEqual("a<b>", result.Name);
            Assert.AreEqual(3, result.Count);
        }

        /// <summary>
        /// The XML carries the types, so the reader needs no type to come back with the graph.
        /// </summary>
        [TestMethod]
        public void SerializationHelperTest()
        {
            Dictionary<string, int> map = new Dictionary<string, int>();
            map["one"] = 1;

            object result = SerializationHelper.XmlToObject(SerializationHelper.ObjectToXml(map));

            Assert.AreEqual(1, ((Dictionary<string, int>)result)["one"]);
        }
    }
}
