using System;
using System.Reflection;

namespace Pegasus.Globalization
{
	/// <summary>
	/// A resource manager whose strings are read by name through an indexer.
	/// </summary>
	public class ResourceManager : System.Resources.ResourceManager
	{
		/// <summary>
		/// Initializes a new instance that looks up the resources of the given base name in the assembly.
		/// </summary>
		/// <param name="baseName">The root name of the resources, such as "MyApp.Strings".</param>
		/// <param name="assembly">The assembly that holds the resources.</param>
		public ResourceManager( string baseName, Assembly assembly ) : base( baseName, assembly )
		{
		}

		/// <summary>
		/// Gets the string resource of the given name for the current UI culture.
		/// </summary>
		/// <param name="name">The name of the resource.</param>
		public string this[ string name ]
		{
			get { return GetString( name ); }
		}
	}
}
