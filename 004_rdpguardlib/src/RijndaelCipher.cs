using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class RijndaelCipher
    {
        /// <summary>
	    /// Encrypts the given string
        /// </summary>
	    /// <param name="plainString">The string to encrypt</param>
	    /// <param name="password">The password to derive the key from</param>
	    /// <returns>Encrypted text prepended with the initialization vector and its length</returns>
        public static string Encrypt(string plainString, string password)
        {
            // Unlike the other ciphers, empty text or password throws here, and CipherDispatcher
            // does not catch it.
            if (string.IsNullOrEmpty(plainString))
                throw new ArgumentNullException(ResourceStringTable.GetString(31663));
            if (string.IsNullOrEmpty(password))
                throw new ArgumentNullException(ResourceStringTable.GetString(31641));

            // Salt and the default iteration count must match Decrypt. Changing either makes
            // stored ciphertext unreadable.
            using (Rfc2898DeriveBytes keyDerived = new Rfc2898DeriveBytes(password, _salt))
            {
                using (RijndaelManaged aesAlg = new RijndaelManaged())
                {
                    // Default RijndaelManaged sizes give a 32-byte key and a 16-byte IV.
                    aesAlg.Key = keyDerived.GetBytes(aesAlg.KeySize / 8);
                    using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                    {
                        using (MemoryStream msEncrypt = new MemoryStream())
                        {
                            // This uses the same layout as DesCipher: a 4-byte IV length in
                            // platform byte order, the IV, then the ciphertext. Here the header is
                            // 20 bytes.
                            msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                            msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                            {
                                // Must match the Encoding.Default used for reading in Decrypt.
                                byte[] plainBytes = Encoding.Default.GetBytes(plainString);
                                csEncrypt.Write(plainBytes, 0, plainBytes.Length);
                                csEncrypt.FlushFinalBlock();

                                // ToArray runs after FlushFinalBlock, so the last padded block is
                                // included. The usings dispose only after the return value is
                                // built.
                                return Convert.ToBase64String(msEncrypt.ToArray());
                            }
                        }
                    }
                }                
            }            
        }

        /// <summary>
	    /// Decrypts the given text
        /// </summary>
	    /// <param name="cipherString">Text to decrypt.  Expects the initialization vector and its length to be pre-pended</param>
	    /// <param name="password">The password to derive the key from</param>
	    /// <returns>Decrypted string</returns>
        public static string Decrypt(string cipherString, string password)
        {
            // Empty input throws ArgumentNullException rather than returning null or an empty
            // string.
            if (string.IsNullOrEmpty(cipherString))
            {
                throw new ArgumentNullException(ResourceStringTable.GetString(31622));
            }
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException(ResourceStringTable.GetString(31601));
            }

            string result = null;

            using (Rfc2898DeriveBytes keyDeriver = new Rfc2898DeriveBytes(password, _salt))
            {
                using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cipherString)))
                {
                    using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
                    {
                        rijndaelManaged.Key = keyDeriver.GetBytes(rijndaelManaged.KeySize / 8);
                        // Reading the header advances the stream, so decryption starts at the
                        // ciphertext.
                        rijndaelManaged.IV = readByteArray(memoryStream);
                        using (ICryptoTransform decryptor = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV))
                        {
                            // A wrong password usually fails the padding check with
                            // CryptographicException, which CipherDispatcher maps to null.
                            result = new StreamReader(new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read), Encoding.Default).ReadToEnd();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Read a byte array from the stream
        /// </summary>
        /// <param name="s">Stream to read from</param>
        /// <returns>Array of bytes read from the stream</returns>
        private static byte[] readByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException(ResourceStringTable.GetString(31614));
            }

            // The length comes from the data itself. An IV size that does not match the block size
            // makes the IV setter throw CryptographicException.
            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException(ResourceStringTable.GetString(31539));
            }

            return buffer;
        }

        /// <summary>
        /// Salt used to derive the key from the password.
        /// </summary>
        private static readonly byte[] _salt = ASCIIEncoding.ASCII.GetBytes(ResourceStringTable.GetString(31508)); 
    }
