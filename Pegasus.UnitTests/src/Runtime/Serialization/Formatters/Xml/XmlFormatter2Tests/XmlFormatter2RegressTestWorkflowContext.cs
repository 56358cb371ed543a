/*
 * Holds two stored XML documents and deserializes each one with a new formatter. Each document
 * describes a generic List of workflow event records in an ObjectGraph section. Elements there
 * name their type only by a numeric TypeRef, and the TypeReferences table after the graph maps
 * each number to an assembly-qualified name, so the reader must resolve every id against that
 * table. The two documents differ in their record, array and enum type names, and in whether the
 * root carries ISerializable='true'. The tests only read the strings and share no other state.
 */
namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Text;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using global::Microsoft.VisualStudio.TestTools.UnitTesting;
    using Pegasus.Runtime.Serialization.Formatters.Xml;

    /// <summary>
    /// Each test feeds a stored XML document to the formatter and passes if deserialization throws
    /// nothing; the result is never inspected.
    /// </summary>
    [TestClass()]
    public class XmlFormatter2RegressTestWorkflowContext
    {
        /// <summary>
        /// The test framework fills this in through the TestContext property below.
        /// </summary>
        private TestContext m_testContextInstance;

        /// <summary>
        /// The root is a List stored through its fields. It has an _items array with four slots,
        /// only the first filled, and the other three written as null Object entries. _size 1 marks
        /// just that first slot as content. The BindingType enum is written as a nested value__
        /// Int32 holding 2. TypeRef 3 is shared by the enum value, WorkflowId and the list fields,
        /// so one table entry serves several elements.
        /// </summary>
        private string m_XmlTest1 = @"
			<XmlFormatter Version='2.0'>
			  <ObjectGraph TypeRef='4' ObjectId='1' ISerializable='true'>
				  <_items TypeRef='5'>
					<_items_element TypeRef='6' ObjectId='3'>
					  <BindingType TypeRef='7' ObjectId='4'>
						<value__ TypeRef='3'>2</value__>
					  </BindingType>
					  <WorkflowId TypeRef='3'>775</WorkflowId>
					  <StateName TypeRef='2'>PrintingState</StateName>
					  <MethodName TypeRef='2'>DataExchange_PrintingComplete</MethodName>
					</_items_element>
					<_items_element TypeRef='8'>null</_items_element>
					<_items_element TypeRef='8'>null</_items_element>
					<_items_element TypeRef='8'>null</_items_element>
				  </_items>
				  <_size TypeRef='3'>1</_size>
				  <_version TypeRef='3'>1</_version>
			  </ObjectGraph>
			  <TypeReferences>
				<Type TypeRef='1'>Pegasus.Workflow.Service.WorkflowContext, Pegasus.Library, Version=2.0.192.0, Culture=neutral, PublicKeyToken=a7ad7231644e419b</Type>
				<Type TypeRef='2'>System.String, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='3'>System.Int32, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='4'>System.Collections.Generic.List`1[[Pegasus.Workflow.Service.WorkflowContext+WorkflowCompletedEventInfo, Pegasus.Library, Version=2.0.192.0, Culture=neutral, PublicKeyToken=a7ad7231644e419b]], mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='5'>Pegasus.Workflow.Service.WorkflowContext+WorkflowCompletedEventInfo[], Pegasus.Library, Version=2.0.192.0, Culture=neutral, PublicKeyToken=a7ad7231644e419b</Type>
				<Type TypeRef='6'>Pegasus.Workflow.Service.WorkflowContext+WorkflowCompletedEventInfo, Pegasus.Library, Version=2.0.192.0, Culture=neutral, PublicKeyToken=a7ad7231644e419b</Type>
				<Type TypeRef='7'>Pegasus.Workflow.Service.WorkflowContext+WorkflowCompletedBindingType, Pegasus.Library, Version=2.0.192.0, Culture=neutral, PublicKeyToken=a7ad7231644e419b</Type>
				<Type TypeRef='8'>System.Object, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
			  </TypeReferences>
			</XmlFormatter>		
		";

        /// <summary>
        /// Has the same list layout and values as the first document apart from WorkflowId. The
        /// root has no ISerializable attribute, so the list has to be rebuilt from its fields
        /// alone. The record, array and enum entries resolve to different type names from those in
        /// the first document.
        /// </summary>
        private string m_XmlTest2 = @"
			<XmlFormatter Version='2.0'>
			  <ObjectGraph TypeRef='4' ObjectId='1'>
				  <_items TypeRef='5'>
					<_items_element TypeRef='6' ObjectId='3'>
					  <BindingType TypeRef='7' ObjectId='4'>
						<value__ TypeRef='3'>2</value__>
					  </BindingType>
					  <WorkflowId TypeRef='3'>4732</WorkflowId>
					  <StateName TypeRef='2'>PrintingState</StateName>
					  <MethodName TypeRef='2'>DataExchange_PrintingComplete</MethodName>
					</_items_element>
					<_items_element TypeRef='8'>null</_items_element>
					<_items_element TypeRef='8'>null</_items_element>
					<_items_element TypeRef='8'>null</_items_element>
				  </_items>
				  <_size TypeRef='3'>1</_size>
				  <_version TypeRef='3'>1</_version>
			  </ObjectGraph>
			  <TypeReferences>
				<Type TypeRef='1'>Pegasus.Workflow.Service.WorkflowContext, Pegasus.Library, Version=2.0.274.0, Culture=neutral, PublicKeyToken=a7ad7231644e419b</Type>
				<Type TypeRef='2'>System.String, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='3'>System.Int32, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='4'>System.Collections.Generic.List`1[[Pegasus.Workflow.Service.WorkflowEventInfo, Pegasus.Library, Version=2.0.274.0, Culture=neutral, PublicKeyToken=a7ad7231644e419b]], mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
				<Type TypeRef='5'>Pegasus.Workflow.Service.WorkflowEventInfo[], Pegasus.Library, Version=2.0.274.0, Culture=neutral, PublicKeyToken=a7ad7231644e419b</Type>
				<Type TypeRef='6'>Pegasus.Workflow.Service.WorkflowEventInfo, Pegasus.Library, Version=2.0.274.0, Culture=neutral, PublicKeyToken=a7ad7231644e419b</Type>
				<Type TypeRef='7'>Pegasus.Workflow.Service.WorkflowEventType, Pegasus.Library, Version=2.0.274.0, Culture=neutral, PublicKeyToken=a7ad7231644e419b</Type>
				<Type TypeRef='8'>System.Object, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</Type>
			  </TypeReferences>
			</XmlFormatter>";

        public TestContext TestContext
        {
            get { return m_testContextInstance; }
            set { m_testContextInstance = value; }
        }

        /// <summary>
        /// Uses a null surrogate selector and the Persistence state, the same arguments the
        /// round-trip helper passes by default.
        /// </summary>
        [TestMethod()]
        public void WorkflowRegressionTest1()
        {
            // The XML keeps its leading whitespace and newlines, so the formatter has to accept a
            // document that does not begin at the first byte.
            byte[] data = Encoding.UTF8.GetBytes(m_XmlTest1);
            // The stream wraps the whole byte array and starts at position zero, so the reader
            // sees the full document, including its leading whitespace.
            using (MemoryStream stream = new MemoryStream(data))
            {
                // A fresh formatter per test keeps any type or object tables it builds while
                // reading from carrying over into the other test.
                XmlFormatter2 formatter = new XmlFormatter2(null, new StreamingContext(StreamingContextStates.Persistence));
                // The returned list is thrown away. A type name the formatter cannot resolve, or
                // an element it cannot map onto a field, surfaces here as an exception.
                formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Runs the same steps as the first test on the second document, so the two differ only in
        /// the stored XML: the root flag and the record types.
        /// </summary>
        [TestMethod()]
        public void WorkflowRegressionTest2()
        {
            // UTF-8 matches the encoding the round-trip helper's output is read back with; the
            // document itself has only ASCII text.
            byte[] data = Encoding.UTF8.GetBytes(m_XmlTest2);
            // The using block disposes the stream even when Deserialize throws, and the thrown
            // exception still reaches the test runner.
            using (MemoryStream stream = new MemoryStream(data))
            {
                XmlFormatter2 formatter = new XmlFormatter2(null, new StreamingContext(StreamingContextStates.Persistence));
                // Passes as long as the call returns, whatever the returned object holds.
                formatter.Deserialize(stream);
            }
        }
    }
}
