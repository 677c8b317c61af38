using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

/// <summary>
/// AES-256-GCM over bytes, laid out as salt (16) | nonce (16) | cipher text | tag (16). The key is
/// PBKDF2 of the password with the salt, which is also the associated data: the format the
/// service reads as version 4.
/// </summary>
public static class ByteCipher
{
    private const int BlockSize = 16;
    private const int Iterations = 10000;

    /// <summary>
    /// A null salt is drawn at random.
    /// </summary>
    public static byte[] EncryptStringToBytes(byte[] plainBytes, string password, byte[] salt)
    {
        salt = salt ?? RandomBytes();
        byte[] nonce = RandomBytes();
        GcmBlockCipher cipher = CreateCipher(true, password, salt, nonce);
        byte[] output = new byte[2 * BlockSize + cipher.GetOutputSize(plainBytes.Length)];
        salt.CopyTo(output, 0);
        nonce.CopyTo(output, BlockSize);
        int length = cipher.ProcessBytes(plainBytes, 0, plainBytes.Length, output, 2 * BlockSize);
        cipher.DoFinal(output, 2 * BlockSize + length);
        return output;
    }

    /// <summary>
    /// Reads the container starting at offset; returns null when it is too short or its tag does
    /// not match the password.
    /// </summary>
    public static byte[] DecryptStringFromBytes(byte[] cipherBytes, string password, int offset)
    {
        int length = cipherBytes.Length - offset - 2 * BlockSize;
        if (length < BlockSize)
            return null;
        byte[] salt = new byte[BlockSize], nonce = new byte[BlockSize];
        System.Array.Copy(cipherBytes, offset, salt, 0, BlockSize);
        System.Array.Copy(cipherBytes, offset + BlockSize, nonce, 0, BlockSize);
        GcmBlockCipher cipher = CreateCipher(false, password, salt, nonce);
        byte[] output = new byte[cipher.GetOutputSize(length)];
        try
        {
            int written = cipher.ProcessBytes(cipherBytes, offset + 2 * BlockSize, length, output, 0);
            cipher.DoFinal(output, written);
        }
        catch (Org.BouncyCastle.Crypto.InvalidCipherTextException)
        {
            return null;
        }
        return output;
    }

    private static GcmBlockCipher CreateCipher(bool encrypt, string password, byte[] salt, byte[] nonce)
    {
        byte[] passwordBytes = new byte[password.Length];
        for (int i = 0; i < password.Length; i++)
            passwordBytes[i] = System.Convert.ToByte(password[i]);
        byte[] key;
        using (var derive = new Rfc2898DeriveBytes(passwordBytes, salt, Iterations))
            key = derive.GetBytes(32);
        var cipher = new GcmBlockCipher(new AesEngine());
        cipher.Init(encrypt, new AeadParameters(new KeyParameter(key), 8 * BlockSize, nonce, salt));
        return cipher;
    }

    private static byte[] RandomBytes()
    {
        byte[] bytes = new byte[BlockSize];
        using (var random = RandomNumberGenerator.Create())
            random.GetBytes(bytes);
        return bytes;
    }
}
