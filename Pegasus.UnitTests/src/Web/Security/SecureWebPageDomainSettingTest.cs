/*
 * Reads SecureWebPage domain pairs through a minimal ConfigurationSection. Its Read method wraps
 * the given add elements in the XML a site's configuration would hold and deserializes them. The
 * tests check that both pairs and their values come through. They also check that a second pair
 * with the same unencrypted URI is refused, and so is an encrypted URI with an ftp scheme. Each
 * refusal is a ConfigurationErrorsException.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using Pegasus.Web.Security.SecureWebPage;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.Web.Security
{
    /// <summary> Unit test for the SecureWebPage domain settings read from configuration. </summary>
    [TestClass]
    public class SecureWebPageDomainSettingTest
    {
        /// <summary> A configuration section holding the domain pairs, as a site's section would. </summary>
        private class DomainsSection : ConfigurationSection
        {
            [ConfigurationProperty( "domains" )]
            public SecureWebPageDomainSettingCollection Domains
            {
                // The configuration system creates this collection from the ConfigurationProperty
                // attribute.
                get { return (SecureWebPageDomainSettingCollection) this[ "domains" ]; }
            }

            public static DomainsSection Read( string domains )
            {
                DomainsSection section = new DomainsSection();
                using ( XmlReader reader = XmlReader.Create( new StringReader( "<secureWebPage><domains>" + domains + "</domains></secureWebPage>" ) ) )
                {
                    // DeserializeSection is protected internal on ConfigurationSection, so the
                    // reading has to happen inside the subclass.
                    section.DeserializeSection( reader );
                }
                return section;
            }
        }

        [TestMethod]
        public void ReadDomainsTest()
        {
            const string Pair = "<add encryptedUri='https://secure.example.com/shop' unencryptedUri='www.example.com' cookieDomain='.example.com' />";
            // The second pair has no cookieDomain and gives a bare host for one URI and a full URL
            // for the other.
            DomainsSection section = DomainsSection.Read( Pair + "<add encryptedUri='secure.example.org' unencryptedUri='http://www.example.org/' />" );

            Assert.AreEqual( 2, section.Domains.Count );
            Assert.AreEqual( "https://secure.example.com/shop", section.Domains[ 0 ].EncryptedUri );
            Assert.AreEqual( "http://www.example.org/", section.Domains[ 1 ].UnencryptedUri );
            Assert.AreEqual( ".example.com", section.Domains[ 0 ].CookieDomain );

            // Reusing the first pair's unencrypted host makes reading fail.
            Assert.ThrowsException<ConfigurationErrorsException>( () => DomainsSection.Read( Pair + "<add encryptedUri='secure2.example.com' unencryptedUri='www.example.com' />" ) );
        }

        [TestMethod]
        public void InvalidUriRefusedTest()
        {
            Assert.ThrowsException<ConfigurationErrorsException>( () => DomainsSection.Read( "<add encryptedUri='ftp://secure.example.com' unencryptedUri='www.example.com' />" ) );
        }
    }
}
