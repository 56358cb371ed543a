/*
 * Checks that Encryptor.Decrypt turns Encryptor.Encrypt's output back into the original text. It
 * also checks that Decrypt reports failure by returning false with an empty string, both for a
 * token whose expiry has passed and for text that was never a token.
 */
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
            string decrypted;
            // The text carries a space, '&' and '=', and the assertion shows they come back
            // unchanged.
            Assert.IsTrue( Encryptor.Decrypt( Encryptor.Encrypt( "a b&c=d" ), out decrypted ) );
            Assert.AreEqual( "a b&c=d", decrypted );
            // Encrypt and Decrypt are both given true here, and with an expiry an hour ahead the
            // token still decodes.
            Assert.IsTrue( Encryptor.Decrypt( Encryptor.Encrypt( "secret", DateTime.Now.AddHours( 1 ), true ), out decrypted, true ) );
            Assert.AreEqual( "secret", decrypted );
        }

        [TestMethod]
        public void ExpiredTokenTest()
        {
            string decrypted;
            // An expiry one minute in the past makes Decrypt fail, and the out value is then
            // empty, not null.
            Assert.IsFalse( Encryptor.Decrypt( Encryptor.Encrypt( "secret", DateTime.Now.AddMinutes( -1 ) ), out decrypted ) );
            Assert.AreEqual( string.Empty, decrypted );
        }

        [TestMethod]
        public void GarbageTokenTest()
        {
            string decrypted;
            Assert.IsFalse( Encryptor.Decrypt( "not a token!", out decrypted, true ) );
            Assert.AreEqual( string.Empty, decrypted );
        }
    }
}
