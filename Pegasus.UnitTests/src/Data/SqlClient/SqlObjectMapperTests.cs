/*
 * Runs SqlObjectMapper against a database built from Script before each test and disposed after
 * it, checking how rows land in Person. Columns reach members by name or through SqlObjectMap, a
 * NULL column leaves its member untouched, {0} arguments travel as values, and stored procedure
 * arguments go in order.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Data.SqlClient;

namespace Pegasus.UnitTests.Data.SqlClient
{
    [TestClass]
    public class SqlObjectMapperTests
    {
        /// <summary>
        /// GO lines split the batches, because CREATE PROCEDURE must start its own batch; the
        /// doubled quote stores Dan O'Neil.
        /// </summary>
        private const string Script = @"
CREATE TABLE People (Id int NOT NULL, Name nvarchar(50) NOT NULL, Age int NULL)
INSERT INTO People VALUES (1, N'Ann', 30)
INSERT INTO People VALUES (2, N'Bob', NULL)
INSERT INTO People VALUES (3, N'Dan O''Neil', 40)
GO
CREATE PROCEDURE PersonByName @Name nvarchar(50), @Id int
AS
    SELECT Id, Name, Age FROM People WHERE Name = @Name AND Id = @Id
GO";

        private SqlServerStandIn m_server;

        public class Person
        {
            public int Id;
            /// <summary>
            /// The Name column fills this property, while Id and Age match by their own names.
            /// </summary>
            [SqlObjectMap("Name")]
            public string FullName { get; set; }
            /// <summary>
            /// -1 marks a member the mapper has not set; Bob's Age is NULL, so his stays -1.
            /// </summary>
            public int? Age = -1;
        }

        [TestInitialize]
        public void Start()
        {
            m_server = new SqlServerStandIn(Script);
        }

        [TestCleanup]
        public void Stop()
        {
            m_server.Dispose();
        }

        [TestMethod]
        public void ExecuteSqlMapsRows()
        {
            SqlObjectMapper<Person> mapper = new SqlObjectMapper<Person>(m_server.Connection);

            // the second call runs through the column map cached by the first
            for (int call = 0; call < 2; call++)
            {
                // {0} takes 2, so only Ids 1 and 2 come back, ordered by Id.
                List<Person> people = mapper.ExecuteSql("SELECT Id, Name, Age FROM People WHERE Id <= {0} ORDER BY Id", 2);

                Assert.AreEqual(2, people.Count);
                Assert.AreEqual(1, people[0].Id);
                Assert.AreEqual("Ann", people[0].FullName);
                Assert.AreEqual(30, people[0].Age);
                Assert.AreEqual(-1, people[1].Age, "a NULL column leaves the member as it is");
            }
        }

        [TestMethod]
        public void ExecuteSqlPassesArgumentsAsValues()
        {
            // The apostrophe would end a literal if it were spliced into the text; finding Id 3
            // shows it reaches the server as a value.
            Person person = new SqlObjectMapper<Person>(m_server.Connection).ExecuteSqlEx("SELECT Id, Name FROM People WHERE Name = {0}", "Dan O'Neil");

            Assert.AreEqual(3, person.Id);
        }

        [TestMethod]
        public void ExecuteStoredProcPassesArguments()
        {
            // Arguments match the procedure's parameters by position: "Bob" goes to @Name and 2 to
            // @Id.
            Person person = new SqlObjectMapper<Person>(m_server.Connection).ExecuteStoredProcEx("PersonByName", "Bob", 2);

            Assert.AreEqual(2, person.Id);
            Assert.AreEqual("Bob", person.FullName);
        }
    }
}
