/*
 * Holds a name, a description and a count in public fields, with no Serializable attribute on the
 * type.
 */
namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
	// Cannot be serializable.
	public struct NonserializationStruct
	{
		#region Public Fields

		public string Name;
		public string Description;
		public int Count;

		#endregion // Public Fields
	}
}
