/*
 * Verifies and decrypts a base64 container whose keys are derived from a passphrase string.
 * Decrypt parses the container with TryReadContainer and gets separate AES and HMAC keys from
 * DeriveKeys. It checks the HMAC over every byte before the tag, and only after that succeeds does
 * it run DecryptAes and decode the result as UTF-8. Empty inputs return an empty string, while any
 * parse, tag or padding failure returns null, so callers can tell the two cases apart.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

internal static class AuthenticatedCipher
{
    /// <summary>
    /// Fixed ASCII marker, including its trailing zero byte (26 bytes), that every container must
    /// start with.
    /// </summary>
    private static readonly byte[] ContainerMagic = Encoding.ASCII.GetBytes("RDPGARD_DPAPI_FALLBACK_V1\0");

    public static string Decrypt(string secret, string entropy)
    {
        // A missing secret or entropy gives an empty string rather than null.
        if (string.IsNullOrEmpty(secret) || string.IsNullOrEmpty(entropy))
        {
            return string.Empty;
        }

        byte[] blob;
        try
        {
            blob = Convert.FromBase64String(secret);
        }
        catch (FormatException)
        {
            return null;
        }

        if (!TryReadContainer(blob, out int iterations, out byte[] salt, out byte[] iv, out byte[] encryptedPayload,
                out byte[] hmac, out int aadLength))
        {
            return null;
        }

        DeriveKeys(entropy, salt, iterations, out byte[] encryptionKey, out byte[] authenticationKey);
        byte[] expectedHmac;
        using (HMACSHA256 hmacSha256 = new HMACSHA256(authenticationKey))
        {
            // The tag covers blob[0..aadLength): marker, version bytes, header integers, salt, IV
            // and ciphertext. Any change to these, including the iteration count, is rejected here
            // before decryption runs.
            expectedHmac = hmacSha256.ComputeHash(blob, 0, aadLength);
        }

        if (!ByteArraysEqual(hmac, expectedHmac))
        {
            return null;
        }

        try
        {
            byte[] plainBytes = DecryptAes(encryptedPayload, encryptionKey, iv);
            return Encoding.UTF8.GetString(plainBytes);
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    private static bool TryReadContainer(byte[] blob, out int iterations, out byte[] salt, out byte[] iv,
        out byte[] encryptedPayload, out byte[] hmac, out int aadLength)
    {
        iterations = 0;
        salt = null;
        iv = null;
        encryptedPayload = null;
        hmac = null;
        aadLength = 0;

        try
        {
            using (MemoryStream stream = new MemoryStream(blob))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                if (!ByteArraysEqual(reader.ReadBytes(ContainerMagic.Length), ContainerMagic))
                {
                    return false;
                }

                // Both version bytes after the marker must equal 1.
                if (reader.ReadByte() != 1 || reader.ReadByte() != 1)
                {
                    return false;
                }

                // BinaryReader reads these five Int32 values little-endian, 20 bytes in all.
                iterations = reader.ReadInt32();
                int saltLength = reader.ReadInt32();
                int ivLength = reader.ReadInt32();
                int encryptedPayloadLength = reader.ReadInt32();
                int hmacLength = reader.ReadInt32();
                // Fixed sizes match what DeriveKeys and DecryptAes expect, and the iteration cap
                // limits how much work DeriveKeys can be asked to do.
                if (saltLength != 16 || ivLength != 16 || hmacLength != 32 || iterations <= 0 || iterations > 1000000 ||
                    encryptedPayloadLength <= 0)
                {
                    return false;
                }

                salt = reader.ReadBytes(saltLength);
                iv = reader.ReadBytes(ivLength);
                encryptedPayload = reader.ReadBytes(encryptedPayloadLength);
                // ReadBytes returns a shorter array at the end of the stream instead of throwing,
                // so a truncated blob is caught by these length checks.
                if (salt.Length != saltLength || iv.Length != ivLength || encryptedPayload.Length != encryptedPayloadLength)
                {
                    return false;
                }

                // The current offset ends the authenticated region. For example, 26 + 2 + 20 + 16
                // + 16 = 80 header bytes plus a 32-byte payload gives 112.
                aadLength = checked((int)stream.Position);
                hmac = reader.ReadBytes(hmacLength);
                if (hmac.Length != hmacLength)
                {
                    return false;
                }

                // Any bytes left after the tag make the container invalid.
                return stream.Position == stream.Length;
            }
        }
        catch (EndOfStreamException)
        {
            return false;
        }
        catch (IOException)
        {
            return false;
        }
        catch (OverflowException)
        {
            return false;
        }
    }

    private static void DeriveKeys(string entropy, byte[] salt, int iterations, out byte[] encryptionKey,
        out byte[] authenticationKey)
    {
        using (Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(
            Encoding.UTF8.GetBytes(entropy), salt, iterations, HashAlgorithmName.SHA256))
        {
            // PBKDF2 with HMAC-SHA256 yields 64 bytes. The first 32 become the AES key and the
            // last 32 the HMAC key, so neither key is reused for the other purpose.
            byte[] master = rfc2898DeriveBytes.GetBytes(64);
            encryptionKey = new byte[32];
            authenticationKey = new byte[32];
            Buffer.BlockCopy(master, 0, encryptionKey, 0, encryptionKey.Length);
            Buffer.BlockCopy(master, encryptionKey.Length, authenticationKey, 0, authenticationKey.Length);
        }
    }

    private static byte[] DecryptAes(byte[] encryptedBytes, byte[] key, byte[] iv)
    {
        using (Aes aes = Aes.Create())
        {
            aes.KeySize = 256;
            aes.Key = key;
            aes.IV = iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.BlockSize = 128;

            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            using (MemoryStream ms = new MemoryStream(encryptedBytes))
            using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
            using (MemoryStream plain = new MemoryStream())
            {
                // A wrong key or bad PKCS7 padding shows up here as a CryptographicException,
                // which Decrypt turns into null.
                cs.CopyTo(plain);
                return plain.ToArray();
            }
        }
    }

    private static bool ByteArraysEqual(byte[] left, byte[] right)
    {
        if (left == null || right == null)
        {
            return false;
        }

        // Seeding diff with the XOR of the lengths makes arrays of different lengths unequal even
        // when the shorter one's zero-padding matches. For example, [1,2] against [1,2,0] gives
        // 2^3 = 1. The loop always runs to the longer length rather than stopping at the first
        // mismatch.
        int diff = left.Length ^ right.Length;
        int max = Math.Max(left.Length, right.Length);
        for (int i = 0; i < max; ++i)
        {
            byte leftByte = i < left.Length ? left[i] : (byte)0;
            byte rightByte = i < right.Length ? right[i] : (byte)0;
            diff |= leftByte ^ rightByte;
        }

        return diff == 0;
    }
}
