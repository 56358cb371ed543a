#region Using Directives

using System;

#endregion

namespace Pegasus.Data.SqlClient
{
	/// <summary>
	/// SqlObjectMapAttribute.
	/// </summary>
	[AttributeUsage( AttributeTargets.Property | AttributeTargets.Field )]
	public class SqlObjectMapAttribute : Attribute
	{
		string m_columnName;

		/// <summary>
		/// Initializes a new instance of the SqlObjectMapAttribute class.
		/// </summary>
		/// <param name="columnName">The column name.</param>
		public SqlObjectMapAttribute(string columnName)
		{
			// Stored exactly as passed, null included. It cannot be changed afterwards.
			m_columnName = columnName;
		}

		/// <summary>
		/// Gets the column name.
		/// </summary>
		public string ColumnName
		{
			get { return m_columnName; }
		}

	}

}
