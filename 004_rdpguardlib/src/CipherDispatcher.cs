using System;
using System.Security.Cryptography;

public static class CipherDispatcher
{
        /// <summary>
        /// Encrypt a string with the cipher selected by the version.
        /// </summary>
        /// <param name="plainText"> Text to be encrypted.</param>
        /// <param name="password">Password to encrypt with.</param>
        /// <param name="version">Version of the encryption.</param>
        /// <returns>An encrypted string.</returns>
        public static string Encrypt(string plainText, string password, int version)
        {
            // Every version other than 1, 2 and 3, including 0 and negatives, uses Base64Cipher.
            // Empty input gives null for version 1, throws for version 2 and gives an empty string
            // otherwise.
            switch (version)
            {
                case 1:
                    return PasswordCipher.Encrypt(plainText, password);

                case 2:
                    return RijndaelCipher.Encrypt(plainText, password);

                case 3:
                    return DesCipher.Encrypt(plainText, password);
                default:
                    return Base64Cipher.Encrypt(plainText, password);
            }
        }

        /// <summary>
        /// Decrypt a string with the cipher selected by the version.
        /// </summary>
        /// <param name="cipherText">String to be decrypted.</param>
        /// <param name="password">Password to decrypt with.</param>
        /// <param name="version">Version of the encryption.</param>
        /// <returns> A decrypted string, or null if decryption fails.</returns>
        public static string Decrypt(string cipherText, string password, int version)
        {
            // Only cryptographic and overflow failures map to null. FormatException from bad
            // Base64 and ArgumentNullException from RijndaelCipher reach the caller.
            try
            {
                switch (version)
                {
                    case 1:
                        return PasswordCipher.Decrypt(cipherText, password);

                    case 2:
                        return RijndaelCipher.Decrypt(cipherText, password);

                    case 3:
                        return DesCipher.Decrypt(cipherText, password);
                    default:
                        return Base64Cipher.Decrypt(cipherText, password);
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (OverflowException)
            {
                // A password character above 255 makes no key.
                return null;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
}
