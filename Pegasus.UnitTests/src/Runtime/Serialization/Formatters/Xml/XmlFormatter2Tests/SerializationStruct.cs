/*
 * Holds the same three public fields as NonserializationStruct, but the Serializable attribute
 * lets runtime serializers accept it.
 */
namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
	using System;

	// Needs to be serializable.
	[Serializable()]
	public struct SerializationStruct
	{
		#region Public Fields

		public string Name;
		public string Description;
		public int Count;

		#endregion // Public Fields
	}
}
