/*
 * Encrypts and decrypts text with Rijndael, deriving both the key and the IV from the password, so
 * nothing but ciphertext is stored in the Base64 output. Encrypt turns UTF-16 text into Base64;
 * Decrypt reverses it. Both methods must derive salt, key and IV the same way and in the same
 * order, or decryption fails. CipherDispatcher routes version 1 here.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class PasswordCipher
{
    /// <summary>
    /// Encrypts text using Rijndael with a key derived from the password.
    /// </summary>
    /// <param name="plainString">Text to encrypt</param>
    /// <param name="password">Password to encrypt with</param>
    /// <returns>Encrypted Base64 string</returns>
    public static string Encrypt(string plainString, string password)
    {
        // Empty text or password gives null here, not an empty string.
        if (string.IsNullOrEmpty(plainString) || string.IsNullOrEmpty(password))
            return null;

        string result = null;

        using (RijndaelManaged crypto = new RijndaelManaged())
        {
            // Encoding.Unicode is UTF-16, two bytes per character, so "ab" becomes 4 bytes;
            // Decrypt must decode with the same encoding.
            byte[] bytes = Encoding.Unicode.GetBytes(plainString);
            // The salt is the password length as ASCII digits, so "secret" (length 6) gives the
            // single byte of "6".
            byte[] bytesLength = Encoding.ASCII.GetBytes(password.Length.ToString());
            using (PasswordDeriveBytes keyDerived = new PasswordDeriveBytes(password, bytesLength))
            {
                // Successive GetBytes calls continue one derived stream, so the 32-byte key must
                // be taken before the 16-byte IV, matching Decrypt.
                using (ICryptoTransform encryptor = crypto.CreateEncryptor(keyDerived.GetBytes(32), keyDerived.GetBytes(16)))
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(bytes, 0, bytes.Length);
                            // The padded final block is only written on FlushFinalBlock, so the
                            // buffer is read after it.
                            cryptoStream.FlushFinalBlock();
                            result = Convert.ToBase64String(memoryStream.ToArray());
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Decrypts text using Rijndael with a key derived from the password.
    /// </summary>
    /// <param name="cipherString">Encrypted string</param>
    /// <param name="password">Password to decrypt with</param>
    /// <returns>Decrypted text</returns>
    public static string Decrypt(string cipherString, string password)
    {
        string result = null;

        if (string.IsNullOrEmpty(cipherString) || string.IsNullOrEmpty(password))
        {
            return result;
        }

        try
        {
            using (RijndaelManaged managedAES = new RijndaelManaged())
            {
                using(MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cipherString)))
                {
                    // Rebuilds the same length-based salt that Encrypt used.
                    byte[] saltBytes = Encoding.ASCII.GetBytes(password.Length.ToString());
                    using (PasswordDeriveBytes key = new PasswordDeriveBytes(password, saltBytes))
                    {
                        using (ICryptoTransform decryptor = managedAES.CreateDecryptor(key.GetBytes(32), key.GetBytes(16)))
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // The buffer is sized to the decoded ciphertext, which padding
                                // keeps at least as long as the plaintext.
                                byte[] byteArray = new byte[Convert.FromBase64String(cipherString).Length];
                                int decryptedByteCount = cryptoStream.Read(byteArray, 0, byteArray.Length);
                                // If no bytes come back, result stays null.
                                if (decryptedByteCount > 0)
                                {
                                    result = Encoding.Unicode.GetString(byteArray, 0, decryptedByteCount);
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (CryptographicException)
        {
        }
            
        // Null here means empty input, no decrypted bytes, or a CryptographicException such as a
        // wrong password's bad padding.
        return result;
    }
}
