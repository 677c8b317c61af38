using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class DesCipher
{
    /// <summary>Encrypts a string with DES.</summary> 
    /// <param name="plainString">The string to encrypt.</param> 
    /// <param name="password">The password to derive the key from.</param>
    /// <returns>Base64 of the IV length, the IV and the encrypted bytes.</returns> 
    public static string Encrypt(string plainString, string password)
    {
        if (string.IsNullOrEmpty(plainString) || string.IsNullOrEmpty(password))
            return string.Empty;
        
        string result = null;

        // Salt and the default iteration count must match Decrypt, or stored ciphertext can no
        // longer be read.
        using (Rfc2898DeriveBytes keyDerived = new Rfc2898DeriveBytes(password, _salt))
        {
            using (DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider())
            {
                // DES KeySize is 64 bits, so this takes 8 bytes.
                desCrypto.Key = keyDerived.GetBytes(desCrypto.KeySize / 8);

                // The provider makes a fresh IV, so equal inputs give different output. The IV is
                // therefore stored with the data.
                using (ICryptoTransform encryptor = desCrypto.CreateEncryptor(desCrypto.Key, desCrypto.IV))
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // Layout is a 4-byte IV length in platform byte order, then the IV, then
                        // the ciphertext. For DES that is a 12-byte header.
                        memoryStream.Write(BitConverter.GetBytes(desCrypto.IV.Length), 0, sizeof(Int32));
                        memoryStream.Write(desCrypto.IV, 0, desCrypto.IV.Length);
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            // Encoding.Default depends on the system, and Decrypt must read with
                            // the same one. Characters it cannot encode are lost.
                            byte[] bytes = Encoding.Default.GetBytes(plainString);
                            cryptoStream.Write(bytes, 0, bytes.Length);
                            // This writes the final padded block, so ToArray includes it.
                            cryptoStream.FlushFinalBlock();
                            result = Convert.ToBase64String(memoryStream.ToArray());
                        }
                    }
                }
            }
        }

        return result;

    }

    /// <summary>Decrypts a string encrypted with DES.</summary> 
    /// <param name="cipherString">The Base64 string to decrypt.</param> 
    /// <param name="password">The password to derive the key from.</param>
    /// <returns>The decrypted string.</returns> 
    public static string Decrypt(string cipherString, string password)
    {
        if (string.IsNullOrEmpty(cipherString) || string.IsNullOrEmpty(password))
            return string.Empty;

        string result = null;

        using (Rfc2898DeriveBytes keyDerived = new Rfc2898DeriveBytes(password, _salt))
        {
            using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cipherString)))
            {
                using (DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider())
                {
                    desCrypto.Key = keyDerived.GetBytes(desCrypto.KeySize / 8);
                    // Reading the header advances the stream, so the CryptoStream below starts at
                    // the ciphertext.
                    desCrypto.IV = getInitializedVectorBytes(memoryStream);
                    using (ICryptoTransform decryptor = desCrypto.CreateDecryptor(desCrypto.Key, desCrypto.IV))
                    {
                        result = new StreamReader(new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read), Encoding.Default).ReadToEnd();
                    }
                }
            }
        }

        return result;
    }

    /// <summary>Gets the initialization vector from the provided memory stream</summary>
    /// <param name="inputStream">the encrypted input stream</param>
    /// <returns>An array of bytes for the initialization vector.</returns>
    private static byte[] getInitializedVectorBytes(Stream inputStream)
    {
        byte[] ivLength = new byte[sizeof(Int32)];
        if (inputStream.Read(ivLength, 0, ivLength.Length) != ivLength.Length)
        {
            throw new SystemException(ResourceStringTable.GetString(31244));
        }
        // The length comes from the data itself. An IV whose size does not fit DES makes the IV
        // setter throw CryptographicException.
        byte[] ivBytes = new byte[BitConverter.ToInt32(ivLength, 0)];
        if (inputStream.Read(ivBytes, 0, ivBytes.Length) != ivBytes.Length)
        {
            throw new SystemException(ResourceStringTable.GetString(31681));
        }
        return ivBytes;
    }

    /// <summary>
    /// Salt used to derive the key from the password.
    /// </summary>
    private static readonly byte[] _salt = Encoding.ASCII.GetBytes(ResourceStringTable.GetString(31650));

}
