/*
 * Defines a configuration element that pairs an encrypted (https) address with an unencrypted
 * (http) address and an optional cookie domain, plus a collection holding such elements keyed by
 * the unencrypted address. Each property reads and writes the underlying ConfigurationElement
 * storage by attribute name and turns empty strings into null on write. The collection creates
 * blank elements for the configuration system to fill, and it rejects a second element with the
 * same unencrypted address.
 */
using System.Configuration;

namespace Pegasus.Web.Security.SecureWebPage
{
    /// <summary>
    /// Represents domain setting configuration.
    /// </summary>
    public class SecureWebPageDomainSetting : ConfigurationElement
    {
        /// <summary>
        /// Constructs a new <see cref="SecureWebPageDomainSetting"/>.
        /// </summary>
        public SecureWebPageDomainSetting()
        {
        }

        /// <summary>
        /// Constructs a new <see cref="SecureWebPageDomainSetting"/>.
        /// </summary>
        /// <param name="encryptedUri"></param>
        public SecureWebPageDomainSetting(string encryptedUri)
        {
            // Assigning through the property setter means an empty string is stored as null rather
            // than as an empty attribute value.
            this.EncryptedUri = encryptedUri;
        }

        /// <summary>
        /// Constructs a new <see cref="SecureWebPageDomainSetting"/>.
        /// </summary>
        /// <param name="encryptedUri"></param>
        /// <param name="unencryptedUri"></param>
        public SecureWebPageDomainSetting(string encryptedUri, string unencryptedUri)
        {
            this.EncryptedUri = encryptedUri;
            this.UnencryptedUri = unencryptedUri;
        }

        /// <summary>
        /// Gets or sets the encrypted URL.
        /// </summary>
        [ConfigurationProperty("encryptedUri")]
        [RegexStringValidator("^(?:|(?:https://)?[\\w\\-][\\w\\.\\-]*(?:/[\\w\\.\\-]+)*/?)$")]
        public string EncryptedUri
        {
            get { return (string)this["encryptedUri"]; }
            set 
            {
                // Null and the empty string are both stored as null, so after a set the getter
                // never returns an empty string.
                if (value != null && value.Length > 0)
                    this["encryptedUri"] = value;
                else
                    this["encryptedUri"] = null;
            }
        }

        /// <summary>
        /// Gets or sets the unencrypted URL.
        /// </summary>
        [ConfigurationProperty("unencryptedUri")]
        [RegexStringValidator("^(?:|(?:http://)?[\\w\\-][\\w\\.\\-]*(?:/[\\w\\.\\-]+)*/?)$")]
        public string UnencryptedUri
        {
            get { return (string)this["unencryptedUri"]; }
            set 
            {
                if (value != null && value.Length > 0)
                    this["unencryptedUri"] = value;
                else
                    this["unencryptedUri"] = null;
            }
        }

        /// <summary>
        /// Gets or sets the cookie domain.
        /// </summary>
        [ConfigurationProperty("cookieDomain")]
        public string CookieDomain
        {
            // CookieDomain has no validator; any non-empty text is stored as given, and empty text
            // becomes null.
            get { return (string)this["cookieDomain"]; }
            set 
            {
                if (value != null && value.Length > 0)
                    this["cookieDomain"] = value;
                else
                    this["cookieDomain"] = null;
            }
        }
    }


    /// <summary>
    /// Represents a collection of <see cref="SecureWebPageDomainSetting"/> sections.
    /// </summary>
    public class SecureWebPageDomainSettingCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// The name of the element.
        /// </summary>
        protected override string ElementName
        {
            get { return "domains"; }
        }


        /// <summary>
        /// Gets a value indicating whether this ConfigurationElementCollection
        /// is looking at throwing exceptions when Setting a duplicate ConfigurationElement.
        /// </summary>
        protected override bool ThrowOnDuplicate
        {
            // Because duplicates throw, two entries whose UnencryptedUri values are equal stop the
            // configuration from loading, rather than the later entry replacing the earlier one.
            get { return true; }
        }

        /// <summary>
        /// Gets the <see cref="SecureWebPageDomainSetting"/> element at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public SecureWebPageDomainSetting this[int index]
        {
            get { return (SecureWebPageDomainSetting)BaseGet(index); }
        }

        /// <summary>
        /// Creates a new <see cref="ConfigurationElement"/>.
        /// </summary>
        /// <returns></returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // The configuration system fills this blank element from the XML attributes after it
            // is created here.
            return new SecureWebPageDomainSetting();
        }


        /// <summary>
        /// Gets the element key for a specified configuration element when
        /// overridden in a derived class.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // The unencrypted address is the element key, so it decides what counts as a duplicate
            // under ThrowOnDuplicate.
            return ((SecureWebPageDomainSetting)element).UnencryptedUri;
        }


        /// <summary>
        /// Determines the index of a specified item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int IndexOf(SecureWebPageDomainSetting item)
        {
            // A null item returns -1 directly instead of being passed to BaseIndexOf.
            if (item == null)
                return -1;

            return this.BaseIndexOf(item);
        }
    }
}
