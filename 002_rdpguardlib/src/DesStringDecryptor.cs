/*
 * Decrypts a base64 payload with DES, using a key derived by PBKDF2 from the password and a fixed
 * ASCII salt. The payload starts with a 4-byte length and an IV of that length, and the rest is
 * ciphertext. ReadByteArray consumes the prefix and IV, so the CryptoStream reads from the first
 * ciphertext byte.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

static class DesStringDecryptor
{
    public static string Decrypt(string base64edciphertext, string password)
    {
        if (string.IsNullOrEmpty(base64edciphertext) || string.IsNullOrEmpty(password))
        {
            return string.Empty;
        }

        string plaintext = null;
        // The default Rfc2898DeriveBytes settings apply, and KeySize / 8 asks for 8 bytes for DES.
        // Invalid base64 throws FormatException.
        using (Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, saltvalue))
        {
            using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(base64edciphertext)))
            using (DESCryptoServiceProvider cryptoServiceProvider = new DESCryptoServiceProvider())
            {
                cryptoServiceProvider.Key = rfc2898DeriveBytes.GetBytes(cryptoServiceProvider.KeySize / 8);
                cryptoServiceProvider.IV = ReadByteArray(memoryStream);
                using (ICryptoTransform cryptoTransform = cryptoServiceProvider.CreateDecryptor(cryptoServiceProvider.Key,
                    cryptoServiceProvider.IV))
                {
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read);
                    StreamReader streamReader = new StreamReader(cryptoStream);
                    plaintext = streamReader.ReadToEnd();
                }
            }
        }

        return plaintext;
    }

    /// <summary>
    /// Reads the 4-byte length in machine byte order and then that many bytes. A short read of
    /// either part throws SystemException.
    /// </summary>
    private static byte[] ReadByteArray(Stream which)
    {
        byte[] bytes = new byte[4];
        if (which.Read(bytes, 0, bytes.Length) != bytes.Length)
        {
            throw new SystemException(StringTable.bj(52522));
        }

        byte[] dInput = new byte[BitConverter.ToInt32(bytes, 0)];
        if (which.Read(dInput, 0, dInput.Length) != dInput.Length)
        {
            throw new SystemException(StringTable.bj(52588));
        }

        return dInput;
    }
    private static readonly byte[] saltvalue = Encoding.ASCII.GetBytes("lanbezo-svc");
}
