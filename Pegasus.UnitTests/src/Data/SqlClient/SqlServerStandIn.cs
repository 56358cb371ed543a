using System;
using Pegasus.Data.SqlClient;
using Pegasus.Stubs.SqlServer;

namespace Pegasus.UnitTests.Data.SqlClient
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServer) on a free loopback port with an empty database,
    /// after running the given scripts; Dispose stops it.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        private SqlEngine m_engine = new SqlEngine(":memory:");
        private TdsServer m_server;
        private SqlDatabaseConnection m_connection;

        public SqlServerStandIn(params string[] scripts)
        {
            Array.ForEach(scripts, m_engine.RunScript);
            m_server = new TdsServer(m_engine);
            m_connection = new SqlDatabaseConnection(string.Format(
                "Data Source=127.0.0.1,{0};User ID=test;Password=test;Encrypt=false;Pooling=false", m_server.Start(0)));
        }

        public SqlDatabaseConnection Connection
        {
            get { return m_connection; }
        }

        public void Dispose()
        {
            m_server.Dispose();
            m_engine.Dispose();
        }
    }
}
