// Stand-in for SQL Server on Linux: runs T-SQL batches and the stored procedures made by
// CREATE PROCEDURE scripts in SQLite (Mono.Data.Sqlite). Statements go to SQLite as written,
// with @parameters bound; IF, ELSE, BEGIN/END and RETURN of procedure bodies are run here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Pegasus.Stubs.SqlServer
{
    /// <summary>
    /// What one statement gave: a result set (Names set), or the count of rows it changed.
    /// </summary>
    public class SqlResult
    {
        public string[] Names;
        public Type[] Types;
        public List<object[]> Rows = new List<object[]>();
        public int Count = -1;
    }

    /// <summary>
    /// An error to report to the client with a SQL Server error number.
    /// </summary>
    public class SqlStandInException : Exception
    {
        public int Number;

        public SqlStandInException(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    /// <summary>
    /// One SQLite database on which batches and stored procedures run, one request at a time.
    /// </summary>
    public class SqlEngine : IDisposable
    {
        private static readonly Regex s_token = new Regex(
            @"--[^\n]*|/\*.*?\*/|N?'(?:[^']|'')*'|\[[^\]]*\]|""[^""]*""|@{0,2}[\w.]+|<>|<=|>=|!=|\s+|.",
            RegexOptions.Singleline);
        private static readonly Regex s_variable = new Regex(@"(?<![@\w])@\w+");
        private static readonly HashSet<string> s_statementStarts = new HashSet<string>(
            new string[] { "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BEGIN", "END", "RETURN", "CREATE", "DROP" },
            StringComparer.OrdinalIgnoreCase);

        private SqliteConnection m_db;
        private object m_lock = new object();
        // procedure name => its parameter names followed by null and then its body tokens
        private Dictionary<string, List<string>> m_procedures =
            new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Opens the SQLite database file, or ":memory:".
        /// </summary>
        public SqlEngine(string file)
        {
            m_db = new SqliteConnection("Data Source=" + file);
            m_db.Open();
        }

        /// <summary>
        /// Runs a script of batches separated by GO lines.
        /// </summary>
        public void RunScript(string script)
        {
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length > 0)
                {
                    ExecuteBatch(batch);
                }
            }
        }

        /// <summary>
        /// Runs a batch: a CREATE PROCEDURE, or statements with the given @parameters.
        /// </summary>
        public List<SqlResult> ExecuteBatch(string sql, params KeyValuePair<string, object>[] args)
        {
            List<string> tokens = Tokenize(sql);
            List<SqlResult> results = new List<SqlResult>();
            lock (m_lock)
            {
                // A procedure is kept only in this engine's memory, not in the SQLite file. It is
                // gone when the engine is disposed, and another engine on the same file does not
                // see it, whereas SQL Server stores procedures in the database.
                if (tokens.Count > 3 && Is(tokens[0], "CREATE") && (Is(tokens[1], "PROC") || Is(tokens[1], "PROCEDURE")))
                {
                    int asIndex = tokens.FindIndex(t => Is(t, "AS"));
                    List<string> procedure = tokens.GetRange(3, asIndex - 3).FindAll(t => t.StartsWith("@"));
                    procedure.Add(null);
                    procedure.AddRange(tokens.GetRange(asIndex + 1, tokens.Count - asIndex - 1));
                    m_procedures[ProcedureName(tokens[2])] = procedure;
                }
                else
                {
                    Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, object> arg in args)
                    {
                        variables[arg.Key] = arg.Value;
                    }
                    Run(tokens, variables, results);
                }
            }
            return results;
        }

        /// <summary>
        /// Runs a stored procedure with its arguments (an empty name binds by position) and gives
        /// the value of its RETURN (0 when it ends without one).
        /// </summary>
        public List<SqlResult> ExecuteProcedure(string name, List<KeyValuePair<string, object>> args, out int status)
        {
            List<SqlResult> results = new List<SqlResult>();
            lock (m_lock)
            {
                List<string> procedure;
                if (!m_procedures.TryGetValue(ProcedureName(name), out procedure))
                {
                    throw new SqlStandInException(2812, string.Format("Could not find stored procedure '{0}'.", name));
                }

                int bodyStart = procedure.IndexOf(null);
                Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < bodyStart; i++)
                {
                    // A parameter that is left out gets NULL in this stub. Defaults written in the
                    // parameter list are dropped along with every other non-@ token, whereas SQL
                    // Server uses the default or raises error 201 for a missing parameter without
                    // one.
                    variables[procedure[i]] = DBNull.Value;
                }
                for (int i = 0; i < args.Count; i++)
                {
                    if (args[i].Key.Length == 0 && i >= bodyStart)
                    {
                        throw new SqlStandInException(8144, string.Format("Procedure or function {0} has too many arguments specified.", name));
                    }
                    if (args[i].Key.Length > 0 && !variables.ContainsKey(args[i].Key))
                    {
                        throw new SqlStandInException(8145, string.Format("{0} is not a parameter for procedure {1}.", args[i].Key, name));
                    }
                    variables[args[i].Key.Length == 0 ? procedure[i] : args[i].Key] = args[i].Value;
                }

                status = Run(procedure.GetRange(bodyStart + 1, procedure.Count - bodyStart - 1), variables, results) ?? 0;
            }
            return results;
        }

        /// <summary>
        /// Closes the database.
        /// </summary>
        public void Dispose()
        {
            m_db.Dispose();
        }

        private int? Run(List<string> tokens, Dictionary<string, object> variables, List<SqlResult> results)
        {
            int index = 0;
            int? status = null;
            while (index < tokens.Count && status == null)
            {
                status = Statement(tokens, ref index, variables, results, true);
            }
            return status;
        }

        // Parses one statement at index, running it when run is set; gives the value of a RETURN run.
        private int? Statement(List<string> tokens, ref int index, Dictionary<string, object> variables, List<SqlResult> results, bool run)
        {
            string word = tokens[index].ToUpperInvariant();
            int? status = null;
            if (word == ";")
            {
                index++;
            }
            else if (word == "BEGIN")
            {
                for (index++; !Is(tokens[index], "END"); )
                {
                    int? inner = Statement(tokens, ref index, variables, results, run && status == null);
                    status = status ?? inner;
                }
                index++;
            }
            else if (word == "IF")
            {
                index++;
                string condition = Collect(tokens, ref index, false);
                bool yes = run && Convert.ToInt64(Execute("SELECT CASE WHEN " + condition + " THEN 1 ELSE 0 END", variables).Rows[0][0]) == 1;
                status = Statement(tokens, ref index, variables, results, yes);
                if (index < tokens.Count && Is(tokens[index], "ELSE"))
                {
                    index++;
                    int? other = Statement(tokens, ref index, variables, results, run && !yes);
                    status = status ?? other;
                }
            }
            else if (word == "RETURN")
            {
                index++;
                string value = Collect(tokens, ref index, false);
                if (run)
                {
                    status = value.Length == 0 ? 0 : Convert.ToInt32(Execute("SELECT " + value, variables).Rows[0][0]);
                }
            }
            else
            {
                string sql = Collect(tokens, ref index, true);
                if (run)
                {
                    results.Add(Execute(sql, variables));
                }
            }
            return status;
        }

        // Gathers the tokens up to the next statement and gives them as SQLite text.
        private static string Collect(List<string> tokens, ref int index, bool statement)
        {
            StringBuilder sql = new StringBuilder();
            int depth = 0, cases = 0;
            bool insert = false;
            for (int start = index; index < tokens.Count; index++)
            {
                string word = tokens[index].ToUpperInvariant();
                if (depth == 0 && cases == 0 && (index > start || !statement)
                    && (word == ";" || s_statementStarts.Contains(word) && !(word == "SELECT" && insert)))
                {
                    break;
                }

                if (word == "(") depth++;
                else if (word == ")") depth--;
                else if (word == "CASE") cases++;
                else if (word == "END" && cases > 0) cases--;
                else if (word == "INSERT") insert = true;
                else if (word == "VALUES") insert = false;

                string token = tokens[index];
                // SQLite's changes() counts only the rows changed by the last INSERT, UPDATE or
                // DELETE. SQL Server's @@ROWCOUNT also counts the rows a SELECT returned.
                if (word == "@@ROWCOUNT") token = "changes()";
                else if (word.StartsWith("N'")) token = token.Substring(1);
                else if (word.StartsWith("DBO.")) token = token.Substring(4);
                sql.Append(token).Append(' ');
            }
            return sql.ToString().Trim();
        }

        private SqlResult Execute(string sql, Dictionary<string, object> variables)
        {
            SqlResult result = new SqlResult();
            try
            {
                using (SqliteCommand command = new SqliteCommand(sql, m_db))
                {
                    foreach (Match match in s_variable.Matches(sql))
                    {
                        object value;
                        if (!variables.TryGetValue(match.Value, out value))
                        {
                            throw new SqlStandInException(137, string.Format("Must declare the scalar variable \"{0}\".", match.Value));
                        }
                        if (!command.Parameters.Contains(match.Value))
                        {
                            command.Parameters.AddWithValue(match.Value, value);
                        }
                    }

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount == 0)
                        {
                            result.Count = reader.RecordsAffected;
                            return result;
                        }

                        result.Names = new string[reader.FieldCount];
                        result.Types = new Type[reader.FieldCount];
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            result.Names[i] = reader.GetName(i);
                            result.Types[i] = reader.GetFieldType(i);
                        }
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            result.Rows.Add(row);
                        }
                    }
                }
            }
            catch (SqliteException e)
            {
                // Every SQLite error is reported with number 50000 here, where SQL Server gives
                // each error its own number, for example 208 for an unknown object.
                throw new SqlStandInException(50000, e.Message);
            }

            // a column without a declared type takes the type of its first value
            for (int i = 0; i < result.Names.Length; i++)
            {
                object[] first = result.Rows.Find(row => !(row[i] is DBNull));
                if (result.Types[i] == typeof(object))
                {
                    result.Types[i] = first == null ? typeof(string) : first[i].GetType();
                }
            }
            return result;
        }

        private static List<string> Tokenize(string sql)
        {
            List<string> tokens = new List<string>();
            foreach (Match match in s_token.Matches(sql))
            {
                if (match.Value.Trim().Length > 0 && !match.Value.StartsWith("--") && !match.Value.StartsWith("/*"))
                {
                    tokens.Add(match.Value);
                }
            }
            return tokens;
        }

        private static string ProcedureName(string name)
        {
            return name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']');
        }

        private static bool Is(string token, string word)
        {
            return string.Equals(token, word, StringComparison.OrdinalIgnoreCase);
        }
    }
}
