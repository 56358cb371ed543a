/*
 * Encrypts strings with a symmetric cipher and returns Base64 text, using single DES by default or
 * TripleDES on request. The key and IV of each cipher are set once in the static constructor.
 * Every overload ends in Encrypt(string, bool), which picks one of two shared provider instances
 * and passes it to getEncryptedToken. The expiration overloads first put the formatted date and a
 * separator in front of the text. getEncryptedToken URL-encodes the input, pushes it through a
 * CryptoStream into memory and Base64-encodes the ciphertext, and it returns an empty string for
 * empty input or any exception.
 */
namespace Pegasus.Security
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Cryptography;
    using System.Web;

    /// <summary>
    /// This class encrypts and decrypts the string using TripleDESCryptoServiceProvider
    /// </summary>
    public static partial class Encryptor
    {
        /// <summary>
        /// Separator placed between the expiration date and the string
        /// </summary>
        private static readonly string[] s_splitter = new string[] { "~!@#$%^" };

        /// <summary>
        /// TripleDESCryptoServiceProvider
        /// </summary>
        private static TripleDESCryptoServiceProvider s_tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();

        /// <summary>
        /// DESCryptoServiceProvider
        /// </summary>
        private static DESCryptoServiceProvider s_DESCryptorServiceProvider = new DESCryptoServiceProvider();

        /// <summary>
        /// Initializes static members of the <see cref="Encryptor" /> class.
        /// </summary>
        static Encryptor()
        {
            ////The key needs to be the same for encryption and decryption. So you need to keep  it some 
            ////where safe (not in code) or use the same values each time for encryption\decryption.

            s_tripleDESCryptoServiceProvider.Key = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
            // The IV length must equal the cipher's 64-bit block size, so it is 8 bytes, and
            // decryption needs this same key and IV.
            s_tripleDESCryptoServiceProvider.IV = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };

            // DES takes exactly an 8-byte key and an 8-byte block-sized IV, and both stay fixed
            // for the life of the process.
            s_DESCryptorServiceProvider.Key = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            s_DESCryptorServiceProvider.IV = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        }

        /// <summary>
        /// Encrypts the string using DESCryptoServiceProvider
        /// </summary>
        /// <param name="str">string encrypt</param>
        /// <returns>Encrypted string</returns>
        public static string Encrypt(string str)
        {
            // Defaults to single DES.
            return Encrypt(str, false);
        }

        /// <summary>
        /// Encrypts the string using TripleDESCryptoServiceProvider or DESCryptoServiceProvider
        /// </summary>
        /// <param name="str">string to encrypt</param>
        /// <param name="useTripleDESEncryption">indicates whether to use TripleDESCryptoServiceProvider or DESCryptoServiceProvider</param>
        /// <returns>Encrypted string</returns>
        public static string Encrypt(string str, bool useTripleDESEncryption)
        {
            if (useTripleDESEncryption)
            {
                return getEncryptedToken(str, s_tripleDESCryptoServiceProvider);
            }
            else
            {
                return getEncryptedToken(str, s_DESCryptorServiceProvider);
            }
        }

        /// <summary>
        /// Encrypts the string using DESCryptoServiceProvider but prepending with expiration date
        /// </summary>
        /// <param name="str">string to encrypt</param>
        /// <param name="expirationDate">expiration date</param>
        public static string Encrypt(string str, DateTime expirationDate)
        {
            return ((Encryptor.Encrypt(str, expirationDate, false)));
        }

        /// <summary>
        /// Encrypts the string using TripleDESCryptoServiceProvider or DESCryptoServiceProvider but prepending with expiration date
        /// </summary>
        /// <param name="str">string to encrypt</param>
        /// <param name="expirationDate">expiration date</param>
        /// <param name="useTripleDESEncryption">indicates whether to use TripleDESCryptoServiceProvider or DESCryptoServiceProvider</param>
        /// <returns></returns>
        public static string Encrypt(string str, DateTime expirationDate, bool useTripleDESEncryption)
        {
            // The date is formatted with DateTime's default current-culture text, followed by the
            // separator and then the text, and the result is encrypted as one string. A decryptor
            // must split on s_splitter[0] and parse the date under the same culture.
            return ((Encryptor.Encrypt(string.Format("{0}{1}{2}", expirationDate, s_splitter[0], str), useTripleDESEncryption)));
        }

        /// <summary>
        /// Encrypt string using TripleDESCryptoServiceProvider or DESCryptoServiceProvider
        /// </summary>
        /// <param name="str">string to encrypt</param>
        /// <param name="cryptoProvider">TripleDESCryptoServiceProvider or DESCryptoServiceProvider</param>
        /// <returns></returns>
        private static string getEncryptedToken(string str, SymmetricAlgorithm cryptoProvider)
        {
            // Null and empty input both return string.Empty, which is the same value a failed
            // encryption returns.
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            try
            {
                ICryptoTransform cryptoTransform = cryptoProvider.CreateEncryptor();

                MemoryStream cryptStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(cryptStream, cryptoTransform, CryptoStreamMode.Write);

                StreamWriter writer = new StreamWriter(cryptoStream);
                // The text is URL-encoded before encryption, so a decryptor must URL-decode after
                // decrypting.
                writer.Write(HttpUtility.UrlEncode(str));
                // Flush moves the writer's buffered characters into the CryptoStream.
                // FlushFinalBlock then pads and writes the last block, and without it the
                // ciphertext would be truncated.
                writer.Flush();
                cryptoStream.FlushFinalBlock();
                // The MemoryStream is rewound so the ciphertext can be read from its first byte.
                cryptStream.Position = 0;

                // With padding, the length is a multiple of 8, so a 5-byte input gives 8 bytes.
                Byte[] encryptedBytes = new Byte[cryptStream.Length];
                cryptStream.Read(encryptedBytes, 0, (int)cryptStream.Length);

                // The bytes are read out before any stream is closed, because a closed
                // MemoryStream can no longer be read.
                writer.Close();
                cryptoStream.Close();
                cryptStream.Close();

                //// Encoded to base64
                return Convert.ToBase64String(encryptedBytes);
            }
            catch (Exception ex)
            {
                // The exception is only traced, and the caller just sees an empty string.
                Trace.WriteLine(ex.Message);
                return string.Empty;
            }
        }
    }
}
