/*
 * Checks SqlTimeStamp equality: equal byte arrays give equal stamps that a HashSet finds, and a
 * default stamp differs from one built from a number, compared in both directions.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Data.SqlTypes;

namespace Pegasus.UnitTests.Data.SqlTypes
{
    [TestClass]
    public class SqlTimeStampTest
    {
        [TestMethod]
        public void EqualityTest()
        {
            HashSet<SqlTimeStamp> stamps = new HashSet<SqlTimeStamp>();
            stamps.Add(new SqlTimeStamp(new byte[] { 0, 0, 0, 0, 0, 0, 7, 209 }));
            Assert.IsTrue(stamps.Contains(new SqlTimeStamp(new byte[] { 0, 0, 0, 0, 0, 0, 7, 209 })));

            Assert.IsFalse(new SqlTimeStamp().Equals(new SqlTimeStamp(2001UL)));
            Assert.IsFalse(new SqlTimeStamp(2001UL).Equals(new SqlTimeStamp()));
        }
    }
}
