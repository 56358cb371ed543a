// Stand-in for SQL Server on Linux: the console program serving a SQLite database over TDS on
// 127.0.0.1 (see TdsServer and SqlEngine).
using System;
using System.IO;
using System.Threading;

namespace Pegasus.Stubs.SqlServer
{
    /// <summary>
    /// SqlServer.exe [-port N] [script.sql ...]: runs the scripts (batches separated by GO lines,
    /// CREATE PROCEDURE among them) on an empty database in memory, then serves until Enter is pressed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 0;
            using (SqlEngine engine = new SqlEngine(":memory:"))
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "-port")
                    {
                        port = int.Parse(args[++i]);
                    }
                    else
                    {
                        engine.RunScript(File.ReadAllText(args[i]));
                    }
                }

                using (TdsServer server = new TdsServer(engine))
                {
                    Console.WriteLine("Listening on 127.0.0.1:{0}", server.Start(port));
                    if (Console.In.ReadLine() == null)
                    {
                        Thread.Sleep(Timeout.Infinite);
                    }
                }
            }
        }
    }
}
