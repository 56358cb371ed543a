/*
 * Checks that Username splits a backslash-joined name into Domain and User, and that a name with
 * no backslash becomes the whole User with Domain set to an empty string.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.DirectoryServices;

namespace Pegasus.UnitTests.DirectoryServices
{
    /// <summary> Unit test for the Username class. </summary>
    [TestClass]
    public class UsernameTest
    {
        [TestMethod]
        public void SplitTest()
        {
            Username name = new Username( @"DOMAIN\user" );
            Assert.AreEqual( "DOMAIN", name.Domain );
            Assert.AreEqual( "user", name.User );

            name = new Username( "user" );
            Assert.AreEqual( string.Empty, name.Domain );
            Assert.AreEqual( "user", name.User );
        }
    }
}
