using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Security;

namespace Pegasus.UnitTests.Security
{
    /// <summary> Unit test for the Encryptor class. </summary>
    [TestClass]
    public class EncryptorTest
    {
        [TestMethod]
        public void RoundTripTest()
        {
            string text;
            Assert.IsTrue( Encryptor.Decrypt( Encryptor.Encrypt( "a b&c=d" ), out text ) );
            Assert.AreEqual( "a b&c=d", text );
            Assert.IsTrue( Encryptor.Decrypt( Encryptor.Encrypt( "secret", DateTime.Now.AddHours( 1 ), true ), out text, true ) );
            Assert.AreEqual( "secret", text );
        }

        [TestMethod]
        public void ExpiredTokenTest()
        {
            string text;
            Assert.IsFalse( Encryptor.Decrypt( Encryptor.Encrypt( "secret", DateTime.Now.AddMinutes( -1 ) ), out text ) );
            Assert.AreEqual( string.Empty, text );
        }

        [TestMethod]
        public void GarbageTokenTest()
        {
            string text;
            Assert.IsFalse( Encryptor.Decrypt( "not a token!", out text, true ) );
            Assert.AreEqual( string.Empty, text );
        }
    }
}
