namespace Pegasus.Security
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;

    /// <summary>
    /// This class encrypts and decrypts the string using TripleDESCryptoServiceProvider
    /// </summary>
    public static partial class Encryptor
    {
        /// <summary>
        /// Decrypt the string using DESCryptoServiceProvider
        /// </summary>
        /// <param name="stringToDecrypt">string to decrypt</param>
        /// <param name="decryptedString">Decrypted string</param>
        /// <returns>Indicates whether the decryption succeeds</returns>
        public static bool Decrypt(string stringToDecrypt, out string decryptedString)
        {
            return Decrypt(stringToDecrypt, out decryptedString, false);
        }

        /// <summary>
        /// Decrypt the string using TripleDESCryptoServiceProvider or DESCryptoServiceProvider
        /// </summary>
        /// <param name="stringToDecrypt">string to decrypt</param>
        /// <param name="decryptedString">Decrypted string</param>
        /// <returns>Indicates whether the decryption succeeds</returns>
        public static bool Decrypt(string stringToDecrypt, out string decryptedString, bool useTripleDESEncryption)
        {
            string decryptedToken;
            if (useTripleDESEncryption)
            {
                decryptedToken = getDecryptedToken(stringToDecrypt, s_tripleDESCryptoServiceProvider);
            }
            else
            {
                decryptedToken = getDecryptedToken(stringToDecrypt, s_DESCryptorServiceProvider);
            }
            
            if (decryptedToken == null)
            {
                decryptedString = string.Empty;
                return false;
            }

            return splitAndCheckExpiration(decryptedToken, out decryptedString);
        }

        /// <summary>
        /// Decrypt the string using TripleDESCryptoServiceProvider or DESCryptoServiceProvider
        /// </summary>
        /// <param name="str">string to decrypt</param>
        /// <returns>The decrypted string, or null if the string cannot be decrypted</returns>
        private static string getDecryptedToken(string str, SymmetricAlgorithm cryptoProvider)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            try
            {
                byte[] Inputbyte = Convert.FromBase64String(str);

                MemoryStream cryptStream = new MemoryStream();
                ICryptoTransform cryptoTransform = cryptoProvider.CreateDecryptor();
                CryptoStream cryptoStream = new CryptoStream(cryptStream, cryptoTransform, CryptoStreamMode.Write);

                cryptoStream.Write(Inputbyte, 0, Inputbyte.Length);
                cryptoStream.FlushFinalBlock();
                cryptStream.Position = 0;

                int tempString = (int)cryptStream.Length;
                Inputbyte = new Byte[tempString];

                cryptStream.Read(Inputbyte, 0, tempString);
                ASCIIEncoding enc = new ASCIIEncoding(); // convert binary encrypted to ASCII  
                string decryptedToken = enc.GetString(Inputbyte);

                cryptoStream.Close();
                cryptStream.Close();

                return ((HttpUtility.UrlDecode(decryptedToken)));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Splits the decrypted token at ~!@#$%^ and check the expiration date.  Returns true, if the expiration date has not been exceeded.
        /// Returns false, if the expiration date has been exceeded. Returns true with the whole token, if the string doesn't contain an expiration date.
        /// </summary>
        /// <param name="decryptedToken">input to split and check expiration date</param>
        /// <param name="decryptedString">output split string</param>
        /// <returns></returns>
        private static bool splitAndCheckExpiration(string decryptedToken, out string decryptedString)
        {
            string[] tokens = decryptedToken.Split(s_splitter, StringSplitOptions.None);
            if (tokens != null && tokens.Length == 2)
            {
                if (DateTime.Parse(tokens[0]) >= DateTime.Now)
                {
                    decryptedString = tokens[1];
                    return true;
                }
                else
                {
                    decryptedString = string.Empty;
                    return false;
                }
            }

            decryptedString = decryptedToken;
            return true;
        }
    }
}
