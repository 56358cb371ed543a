using System;
using System.Data;
using System.Data.SqlClient;

namespace Pegasus.Data.SqlClient
{
    /// <summary>
    /// One open connection to a SQL Server database, running SQL and stored procedures on it.
    /// Stored procedure arguments are passed by position as parameters.
    /// </summary>
    public class SqlDatabaseAccess : IDisposable
    {
        private SqlConnection m_connection;

        /// <summary>
        /// Opens a connection with the given connection string.
        /// </summary>
        /// <param name="connectionString">The SQL Server connection string</param>
        public SqlDatabaseAccess(string connectionString)
        {
            m_connection = new SqlConnection(connectionString);
            m_connection.Open();
        }

        /// <summary>
        /// Runs the SQL, with the arguments as its parameters @p0, @p1, ..., and returns a reader over its results.
        /// </summary>
        public SqlDataReader SqlReader(string sql, params object[] args)
        {
            return CreateSqlCommand(sql, args).ExecuteReader();
        }

        /// <summary>
        /// Runs the SQL, with the arguments as its parameters @p0, @p1, ..., and returns its results as a table.
        /// </summary>
        public DataTable SqlDataTable(string sql, params object[] args)
        {
            return FillTable(CreateSqlCommand(sql, args));
        }

        /// <summary>
        /// Runs the stored procedure and returns a reader over its results.
        /// </summary>
        public SqlDataReader StoredProcReader(string proc, params object[] args)
        {
            return CreateStoredProcCommand(proc, args).ExecuteReader();
        }

        /// <summary>
        /// Runs the stored procedure and returns its results as a table.
        /// </summary>
        public DataTable StoredProcDataTable(string proc, params object[] args)
        {
            return FillTable(CreateStoredProcCommand(proc, args));
        }

        /// <summary>
        /// Runs the stored procedure, which returns no results.
        /// </summary>
        public void StoredProcNonQuery(string proc, params object[] args)
        {
            CreateStoredProcCommand(proc, args).ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the stored procedure and returns the value of its RETURN statement.
        /// </summary>
        public object StoredProcWithReturn(string proc, params object[] args)
        {
            SqlCommand command = CreateStoredProcCommand(proc, args);
            SqlParameter returnValue = command.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
            returnValue.Direction = ParameterDirection.ReturnValue;
            command.ExecuteNonQuery();
            return returnValue.Value;
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Dispose()
        {
            m_connection.Dispose();
        }

        private SqlCommand CreateStoredProcCommand(string proc, object[] args)
        {
            SqlCommand command = new SqlCommand(proc, m_connection);
            command.CommandType = CommandType.StoredProcedure;
            foreach (object arg in args)
            {
                // an unnamed parameter is passed by position; Add names it "ParameterN", so the
                // name is cleared after
                command.Parameters.Add(new SqlParameter(string.Empty, arg ?? DBNull.Value)).ParameterName = string.Empty;
            }
            return command;
        }

        private SqlCommand CreateSqlCommand(string sql, object[] args)
        {
            SqlCommand command = new SqlCommand(sql, m_connection);
            for (int i = 0; i < args.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return command;
        }

        private static DataTable FillTable(SqlCommand command)
        {
            DataTable table = new DataTable();
            using (SqlDataReader reader = command.ExecuteReader())
            {
                table.Load(reader);
            }
            return table;
        }
    }
}
