/*
 * Checks that UriEx.ReplaceHost swaps only the host, keeping the scheme, path and query string as
 * they were.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests
{
    [TestClass]
    public class UriExTest
    {
        [TestMethod]
        public void ReplaceHost()
        {
            UriEx uri = new UriEx("http://old.example/path/page?q=1").ReplaceHost("new.example");
            Assert.AreEqual("http://new.example/path/page?q=1", uri.ToString());
        }
    }
}
