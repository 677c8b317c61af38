using System;
using System.Security.Cryptography;
using System.Text;

public static class Base64Cipher
{
    /// <summary>
    /// Encrypts a string with the byte cipher and returns it as Base64.
    /// </summary>
    /// <param name="plainString">Text to be encrypted</param>
    /// <param name="password">Password to be used for encryption</param>
    /// <returns>Encrypted Base64 string</returns>
    public static string Encrypt(string plainString, string password)
    {
        // Empty text or password gives an empty string rather than an exception or null.
        if (string.IsNullOrEmpty(plainString) || string.IsNullOrEmpty(password))
            return string.Empty;

        return Convert.ToBase64String(ByteCipher.EncryptStringToBytes(Encoding.UTF8.GetBytes(plainString), password, null));
    }

    /// <summary>
    /// Decrypts a Base64 string with the byte cipher.
    /// </summary>
    /// <param name="cipherString">Encrypted Text</param>
    /// <param name="password">Password that was used for encryption</param>
    /// <returns>Decrypted plain text</returns>
    public static string Decrypt(string cipherString, string password)
    {
        if (string.IsNullOrEmpty(cipherString) || string.IsNullOrEmpty(password))
            return string.Empty;

        // Input that is not valid Base64 throws FormatException here, before any decryption.
        byte[] bytes = ByteCipher.DecryptStringFromBytes(Convert.FromBase64String(cipherString), password, 0);

        if (bytes != null)
            return Encoding.UTF8.GetString(bytes);

        // Null only when ByteCipher yields no bytes, so callers can tell this apart from the
        // empty-input case.
        return null;
    }
}
