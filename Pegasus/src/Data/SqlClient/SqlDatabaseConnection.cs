using System;

namespace Pegasus.Data.SqlClient
{
    /// <summary>
    /// A SQL Server database, named by its connection string, on which
    /// <see cref="SqlDatabaseAccess"/> objects are opened.
    /// </summary>
    public class SqlDatabaseConnection
    {
        private string m_connectionString;

        /// <summary>
        /// Constructs a new <see cref="SqlDatabaseConnection"/> for the given connection string.
        /// </summary>
        /// <param name="connectionString">The SQL Server connection string</param>
        public SqlDatabaseConnection(string connectionString)
        {
            m_connectionString = connectionString;
        }

        /// <summary>
        /// Opens a new connection to the database.
        /// </summary>
        public SqlDatabaseAccess CreateDatabaseAccess()
        {
            return new SqlDatabaseAccess(m_connectionString);
        }
    }
}
