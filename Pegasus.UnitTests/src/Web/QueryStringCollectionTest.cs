/*
 * Checks that QueryStringCollection decodes values, finds keys regardless of case, and reads a key
 * with no '=' as empty. It also checks the written form, with '=' in a value escaped as %3d and an
 * empty value as 'key='.
 */
using System;
using Pegasus.Web;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.Web
{
    /// <summary> Unit test for the QueryStringCollection class. </summary>
    [TestClass]
    public class QueryStringCollectionTest
    {
        [TestMethod]
        public void ParseAndWriteBackTest()
        {
            QueryStringCollection query = new QueryStringCollection( "name=Ada+L%26Co&token=YWJj==&empty" );

            Assert.AreEqual( "Ada L&Co", query["NAME"] );
            Assert.AreEqual( "YWJj==", query["token"] );
            Assert.AreEqual( string.Empty, query["empty"] );
            Assert.AreEqual( "name=Ada+L%26Co&token=YWJj%3d%3d&empty=", query.ToString() );
        }
    }
}
