/*
 * Checks that XmlFormatter2, with its binder's UnknownTypeReplacement flag turned on, puts a bare
 * System.Object in place of any type name it cannot resolve, instead of failing the whole read.
 * The two XML constants describe the same one-entry Hashtable graph but differ in which
 * TypeReferences entry holds the unresolvable name: a nested value in one, the root in the other.
 * Both tests pass their constant through the shared Deserialize helper, which encodes the text,
 * builds the formatter, sets the flag and reads the graph. The flag must be set on the binder
 * before Deserialize runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Runtime.Serialization.Formatters.Xml;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using Pegasus.Runtime.Serialization;

namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    /// <summary>
    /// Summary description for XmlFormatter2UnknowTypeTest
    /// </summary>
    [TestClass]
    public class XmlFormatter2UnknownTypeTest
    {
        /// <summary>
        /// Every element's TypeRef attribute points into the TypeReferences list at the end, and
        /// ObjectId numbers each object in the graph. Here the root (TypeRef 1) is a normal
        /// Hashtable with the single key "TheKey". The value element uses TypeRef 9, which names
        /// ThisIsTheUnknownTypeForDateTime, a name the test expects the binder to fail to resolve.
        /// </summary>
        const string xmlHashtable1 = @"
			<XmlFormatter Version='2.0'>
			  <ObjectGraph TypeRef='1' ObjectId='1' ISerializable='true'>
				<LoadFactor TypeRef='2' StringValue='0.72'>
				  <Bytes TypeRef='3'>
					<Bytes_element TypeRef='4'>236</Bytes_element>
					<Bytes_element TypeRef='4'>81</Bytes_element>
					<Bytes_element TypeRef='4'>56</Bytes_element>
					<Bytes_element TypeRef='4'>63</Bytes_element>
				  </Bytes>
				</LoadFactor>
				<Version TypeRef='5'>1</Version>
				<Comparer TypeRef='6'>null</Comparer>
				<HashCodeProvider TypeRef='6'>null</HashCodeProvider>
				<HashSize TypeRef='5'>11</HashSize>
				<Keys TypeRef='7'>
				  <Keys_element TypeRef='8'>TheKey</Keys_element>
				</Keys>
				<Values TypeRef='7'>
				  <Values_element TypeRef='9' ObjectId='2' ISerializable='true'>
					<ticks TypeRef='10'>632897592327913064</ticks>
					<dateData TypeRef='11'>9856269629182688872</dateData>
				  </Values_element>
				</Values>
			  </ObjectGraph>
			  <TypeReferences>
				<Type TypeRef='1'>System.Collections.Hashtable, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='2'>System.Single, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='3'>System.Byte[], mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='4'>System.Byte, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='5'>System.Int32, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='6'>System.Object, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='7'>System.Object[], mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='8'>System.String, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='9'>ThisIsTheUnknownTypeForDateTime, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='10'>System.Int64, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='11'>System.UInt64, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
			  </TypeReferences>
			</XmlFormatter>
		";

        /// <summary>
        /// Same graph as xmlHashtable1, but TypeRef 1, the root, names
        /// ThisIsTheUnknownTypeForHashtable, and TypeRef 9 is the real System.DateTime. Here the
        /// unresolvable type is the top-level object rather than a child.
        /// </summary>
        const string xmlHashtable2 = @"
			<XmlFormatter Version='2.0'>
			  <ObjectGraph TypeRef='1' ObjectId='1' ISerializable='true'>
				<LoadFactor TypeRef='2' StringValue='0.72'>
				  <Bytes TypeRef='3'>
					<Bytes_element TypeRef='4'>236</Bytes_element>
					<Bytes_element TypeRef='4'>81</Bytes_element>
					<Bytes_element TypeRef='4'>56</Bytes_element>
					<Bytes_element TypeRef='4'>63</Bytes_element>
				  </Bytes>
				</LoadFactor>
				<Version TypeRef='5'>1</Version>
				<Comparer TypeRef='6'>null</Comparer>
				<HashCodeProvider TypeRef='6'>null</HashCodeProvider>
				<HashSize TypeRef='5'>11</HashSize>
				<Keys TypeRef='7'>
				  <Keys_element TypeRef='8'>TheKey</Keys_element>
				</Keys>
				<Values TypeRef='7'>
				  <Values_element TypeRef='9' ObjectId='2' ISerializable='true'>
					<ticks TypeRef='10'>632897592327913064</ticks>
					<dateData TypeRef='11'>9856269629182688872</dateData>
				  </Values_element>
				</Values>
			  </ObjectGraph>
			  <TypeReferences>
				<Type TypeRef='1'>ThisIsTheUnknownTypeForHashtable, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='2'>System.Single, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='3'>System.Byte[], mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='4'>System.Byte, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='5'>System.Int32, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='6'>System.Object, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='7'>System.Object[], mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='8'>System.String, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='9'>System.DateTime, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='10'>System.Int64, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='11'>System.UInt64, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
			  </TypeReferences>
			</XmlFormatter>
		";

        #region "Standard VS Test code"
        public XmlFormatter2UnknownTypeTest()
        {
        }

        /// <summary>
        /// Backing field for TestContext, which the test framework assigns before each test runs.
        /// </summary>
        private TestContext m_testContextInstance;

        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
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
        #endregion


        /// <summary>
        /// The root type resolves, so the Hashtable itself must load with its one entry. Only the
        /// value stored under "TheKey" should come back replaced.
        /// </summary>
        [TestMethod]
        public void UnknowTypeTestSubObject()
        {
            // First deserialize unknown object
            Hashtable thisTable = (Hashtable)Deserialize(xmlHashtable1);

            // Test the reults
            Assert.IsNotNull(thisTable, "Table was not deserialized correctly");
            Assert.IsTrue(thisTable.Count == 1, "Table should only have one item it it");
            Assert.IsNotNull(thisTable["TheKey"], "The key does not exist in the table");
            // Comparing GetType() to typeof(object) needs an exact match, so any subclass returned
            // as the replacement fails this check.
            Assert.IsTrue(thisTable["TheKey"].GetType() == typeof(object), "Wrong type was returned should be an object");
        }

        [TestMethod]
        public void UnknowTypeTestRootObject()
        {
            // No cast to Hashtable here, because the root's own type is the unknown one. If the
            // replacement works, such a cast would throw InvalidCastException.
            object thisTable = Deserialize(xmlHashtable2);

            // Test the reults
            Assert.IsNotNull(thisTable, "Table was not deserialized correctly");
            // The root itself must be exactly System.Object, which shows the replacement also
            // applies at the top of the graph.
            Assert.IsTrue(thisTable.GetType() == typeof(object), "Wrong type was returned should be an object");
        }

        /// <summary>
        /// Shared by both tests so they build the formatter the same way. It returns whatever
        /// object the formatter produces.
        /// </summary>
        private object Deserialize(string xml)
        {
            // The formatter reads from a stream, so the XML constant is turned into UTF-8 bytes
            // and wrapped in a MemoryStream.
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                // Format the object graph
                XmlFormatter2 formatter = new XmlFormatter2(null, new StreamingContext(StreamingContextStates.Persistence));
                ((ObjectSerializationBinder)formatter.Binder).UnknownTypeReplacement = true;
                // The object graph is fully built when Deserialize returns, so disposing the
                // stream afterwards is harmless.
                return formatter.Deserialize(stream);
            }
        }
    }
}
