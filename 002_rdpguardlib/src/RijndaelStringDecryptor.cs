/*
 * Decrypts a base64 payload with RijndaelManaged, using the same framing as the DES variant: a
 * 4-byte length, that many IV bytes, then ciphertext. The key comes from PBKDF2 over the password
 * and a fixed ASCII salt. Unlike the DES variant, it rejects empty input by throwing instead of
 * returning string.Empty.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

static class RijndaelStringDecryptor
{
    /// <summary>
    /// Throws ArgumentNullException when either argument is null or empty; invalid base64 throws
    /// FormatException.
    /// </summary>
    public static string Decrypt(string base64edciphertext, string password)
    {
        if (string.IsNullOrEmpty(base64edciphertext))
        {
            throw new ArgumentNullException("base64edciphertext");
        }

        if (string.IsNullOrEmpty(password))
        {
            throw new ArgumentNullException("password");
        }

        string plaintext = null;
        using (Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, saltvalue))
        {
            using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(base64edciphertext)))
            using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
            {
                // RijndaelManaged defaults to a 256-bit key, so 32 derived bytes are used, and the
                // IV read from the stream must match the 16-byte block.
                rijndaelManaged.Key = rfc2898DeriveBytes.GetBytes(rijndaelManaged.KeySize / 8);
                rijndaelManaged.IV = ReadByteArray(memoryStream);
                using (ICryptoTransform cryptoTransform = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key,
                    rijndaelManaged.IV))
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
    /// Reads a 4-byte length in machine byte order, then that many bytes, and throws
    /// SystemException on a short read.
    /// </summary>
    private static byte[] ReadByteArray(Stream which)
    {
        byte[] bytes = new byte[4];
        if (which.Read(bytes, 0, bytes.Length) != bytes.Length)
        {
            throw new SystemException(@"Stream did not contain properly formatted byte array");
        }

        byte[] dInput = new byte[BitConverter.ToInt32(bytes, 0)];
        if (which.Read(dInput, 0, dInput.Length) != dInput.Length)
        {
            throw new SystemException(@"Stream did not contain properly formatted byte array");
        }

        return dInput;
    }
    private static readonly byte[] saltvalue = Encoding.ASCII.GetBytes("lanbezo-svc");
}
