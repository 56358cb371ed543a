using System;

namespace Pegasus.Log4Net.Config {
	/// <summary>
	/// Assembly level attribute that specifies an additional
	/// logger repository name to use when loading configuration
	/// for this assembly
	/// </summary>
	/// <remarks>
	/// <para>
	/// Repository aliases can only be used if the repository they
	/// are created for inherits from <see cref="Repository.Hierarchy.Hierarchy"/>.
	/// </para>
	/// <example>The following example demonstrates setting an alias repository:
	/// <code>
	/// [assembly: log4net.Config.AliasRepository("MyAlias")]
	/// </code>
	/// </example>
	/// </remarks>
	// just using the name "log4net.Config.AliasRepository" will cause the VisualBasic compiler choke with a message:
	// Type 'log4net.Config.AliasRepository' cannot be inherited, it is declared 'NotInheritable'.
	// so we use a lengthy class name here to work around that problem.
	[Serializable]
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class AliasRepositoryAttribute : Attribute {
		/// <summary>
		/// AllowMultiple lets one assembly carry several of these attributes, each holding its own
		/// alias name.
		/// </summary>
		string m_name;
		/// <summary>
		/// Initialise the Attribute with the alias name
		/// </summary>
		/// <param name="name">The aliased repository name</param>
		/// <remarks>
		/// <para>
		/// Initialise the Attribute with the alias name
		/// </para>
		/// </remarks>
		public AliasRepositoryAttribute(string name) {
			// The name goes through the setter, so the constructor and the named-argument form
			// store it the same way.
			Name = name;
		}
		/// <summary>
		/// Gets or sets the name of the repository to alias.
		/// </summary>
		/// <value>
		/// The alias for the repository.
		/// </value>
		public string Name {
			get { return m_name; }
			// A public setter lets the name be given as a named attribute argument.
			set { m_name = value; }
		}
	}
}
