/*
 * Exercises ObjectSerializationBinder.BindToType, which maps an assembly name plus type name to a
 * Type loaded in the running process. The first test checks that names carrying assembly versions
 * other than the loaded ones still bind to the current types. The second turns on
 * UnknownTypeReplacement and checks that names which cannot be resolved come back as
 * typeof(object) instead of null. Each test builds its own binder, so the replacement flag set in
 * one test does not carry into the other.
 */
namespace Pegasus.UnitTests.Runtime.Serialization
{
	using System;
	using global::Microsoft.VisualStudio.TestTools.UnitTesting;
	using pegRun = Pegasus.Runtime;

	/// <summary>
	/// Summary description for ObjectBinderTest
	/// </summary>
	[TestClass]
	public class ObjectBinderTest
	{
		#region Private Fields

		/// <summary>
		/// Assigned by the test framework through the TestContext property before each test runs.
		/// </summary>
		private TestContext m_testContextInstance;

		#endregion // Private Fields


		#region Constructors

		public ObjectBinderTest()
		{
		}

		#endregion // Constructors


		#region Public Properties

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

		#endregion // Public Properties


		#region Public Methods

		[TestMethod]
		public void BindingTest()
		{
			pegRun.Serialization.ObjectSerializationBinder binder =
				new pegRun.Serialization.ObjectSerializationBinder();

			// The assembly name is in full form (name, version, culture, public key token), as a
			// serialized stream records it.
			string assemblyName = "mscorlib, Version=2.0.0.0, " +
				"Culture=neutral, PublicKeyToken=b77a5c561934e089";
			string typeName = "System.Int32";
			Type boundType = binder.BindToType(assemblyName, typeName);
			Assert.IsNotNull(boundType, "could not match current int type");
			Assert.IsTrue(boundType == typeof(int), "Int32 type not matched");

			// An assembly version that differs from the first call must still bind to the int type
			// of the running process, so the binder cannot require an exact version match.
			assemblyName = "mscorlib, Version=1.0.5000.0, " +
				"Culture=neutral, PublicKeyToken=b77a5c561934e089";
			typeName = "System.Int32";
			boundType = binder.BindToType(assemblyName, typeName);
			Assert.IsNotNull(boundType, "could not match previous int type");
			Assert.IsTrue(boundType == typeof(int), "Int32 type not matched");

			// A library type binds to the same Type as typeof(DateTimeReoccurringDaily), which
			// resolves to Pegasus.DateTimeReoccurringDaily because this test namespace is nested
			// inside Pegasus.
			assemblyName = "Pegasus.Library, Version=0.0.0.1, " +
				"Culture=neutral, PublicKeyToken=a7ad7231644e419b";
			typeName = "Pegasus.DateTimeReoccurringDaily";
			boundType = binder.BindToType(assemblyName, typeName);
			Assert.IsNotNull(boundType, "could not match DateTimeReoccurringDaily type");
			Assert.IsTrue(boundType == typeof(DateTimeReoccurringDaily),
				"DateTimeReoccurringDaily type not matched");
		}

		[TestMethod]
		public void UnknownBindingTest()
		{
			pegRun.Serialization.ObjectSerializationBinder binder =
				new pegRun.Serialization.ObjectSerializationBinder();
			// With this flag set, both unresolved names below are asserted to bind to
			// typeof(object) rather than fail.
			binder.UnknownTypeReplacement = true;

			// Case one: the assembly name refers to the Pegasus library, but the type name does
			// not match any type in it.
			string assemblyName = "Pegasus.Library, Version=1.0.0.0, " +
				"Culture=neutral, PublicKeyToken=a7ad7231644e419b";
			string typeName = "JunkType1";
			Type boundType = binder.BindToType(assemblyName, typeName);
			Assert.IsNotNull(boundType, "could not match Object type");
			Assert.IsTrue(boundType == typeof(object), "Object type not matched");

			// Case two: neither the assembly nor the type can be found.
			assemblyName = "Does.Not.Exist, Version=1.0.0.0, " +
				"Culture=neutral, PublicKeyToken=a7ad7231644e419b";
			typeName = "JunkType2";
			boundType = binder.BindToType(assemblyName, typeName);
			Assert.IsNotNull(boundType, "could not match Object type");
			Assert.IsTrue(boundType == typeof(object), "Object type not matched");
		}

		#endregion // Public Methods
	}
}
