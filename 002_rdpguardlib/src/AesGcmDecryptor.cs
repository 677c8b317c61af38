/*
 * Decrypts a base64 payload laid out as 16-byte salt, 16-byte nonce, ciphertext and 16-byte tag,
 * using AES-256 in GCM mode built by hand on a single-block AES encryptor. Decrypt splits the
 * payload and derives a 32-byte key from the password and salt. CheckAndDecrypt then recomputes
 * the tag with GHASH (HashHelper, GHASHUpdate, GFMultiply) and runs counter mode only if the tag
 * matches. The salt is also the associated data, so it affects both the key and the tag.
 */
using System;
using System.Security.Cryptography;
using System.Text;

static class AesGcmDecryptor
{
    /// <summary>
    /// Returns string.Empty when either argument is null or empty, and null for invalid base64, a
    /// payload under 48 bytes, or a tag mismatch.
    /// </summary>
    public static string Decrypt(string base64edciphertext, string password)
    {
        if (string.IsNullOrEmpty(base64edciphertext) || string.IsNullOrEmpty(password))
        {
            return string.Empty;
        }

        byte[] full;
        try { full = Convert.FromBase64String(base64edciphertext); }
        catch (FormatException) { return null; }
        // 48 bytes covers salt, nonce and tag, so an empty message is accepted; a 60-byte payload
        // leaves 12 message bytes at offsets 32 to 43.
        if (full.Length < 3 * 16) return null;

        // Get the key derivation salt, also used as associated data
        byte[] salt = GetBytes(full, 0, 16);

        // Get the nonce
        byte[] nonce = GetBytes(full, 16, 16);

        // Get the actual encrypted message, and calculate it's length
        int encryptedMessageLength = full.Length - (16 * 3);
        byte[] encryptedMessageBytes = GetBytes(full, 32, encryptedMessageLength);

        // Get the authentication tag
        byte[] tag = GetBytes(full, full.Length - 16, 16);

        var r = CheckAndDecrypt(KeyDerivationFunction(password, salt), nonce, salt,
            encryptedMessageBytes, tag, out byte[] decryptedText);
        return r ? Encoding.UTF8.GetString(decryptedText) : null;
    }
    /// <summary>
    /// Runs PBKDF2 with 10,000 iterations over the password bytes and the raw salt, and returns 32
    /// bytes for AES-256.
    /// </summary>
    private static byte[] KeyDerivationFunction(string password, byte[] base64EncodedSalt)
    {
        byte[] salt = BytesFromString(password);
        using (var cryptData = new Rfc2898DeriveBytes(salt, base64EncodedSalt, iterations: 10000))
        {
            byte[] keyDerivationFunction = cryptData.GetBytes(256 / 8);
            return keyDerivationFunction;
        }
    }
    /// <summary>
    /// Maps each char to one byte by its code; Convert.ToByte throws OverflowException for any char
    /// above U+00FF, so such passwords fail here.
    /// </summary>
    private static byte[] BytesFromString(string input)
    {
        byte[] bts = new byte[input.Length];
        for (int i = 0; i < input.Length; i++)
        {
            bts[i] = Convert.ToByte(input[i]);
        }

        return bts;
    }
    /// <summary>
    /// H is the encryption of a zero block, J0 comes from the nonce, and the expected tag is E(K,
    /// J0) XOR GHASH(H, A, C). Counter mode starts at J0 plus one because J0 only masks the tag.
    /// </summary>
    private static bool CheckAndDecrypt(byte[] key, byte[] nonce, byte[] associatedData, byte[] encryptedMessageBytes,
        byte[] tag, out byte[] decrypted)
    {
        byte[] hashKey = EncryptBlock(key, new byte[16]);
        byte[] counter = DeriveCounterBlock(hashKey, nonce);
        byte[] hash = HashHelper(hashKey, associatedData, encryptedMessageBytes);
        byte[] expectedTag = ByteArrayXor(EncryptBlock(key, counter), hash);
        if (!CompareBytes(tag, expectedTag))
        {
            decrypted = null;
            return false;
        }

        decrypted = AESCTRDecrypt(key, Incremented(counter), encryptedMessageBytes);
        return true;
    }
    /// <summary>
    /// A 12-byte nonce becomes nonce followed by 00 00 00 01. Any other length, such as the 16
    /// bytes Decrypt always passes, is hashed with a length block of zero and the nonce bit length
    /// (128).
    /// </summary>
    private static byte[] DeriveCounterBlock(byte[] hashKey, byte[] nonce)
    {
        if (12 == nonce.Length)
        {
            var block = new byte[16];
            Buffer.BlockCopy(nonce, 0, block, 0, nonce.Length);
            block[15] = 1;
            return block;
        }

        return HashHelper(hashKey, nonce, null, 0, (ulong)nonce.Length * 8);
    }
    private static byte[] HashHelper(byte[] hashKey, byte[] associatedData, byte[] cipherText)
    {
        return HashHelper(hashKey, associatedData, cipherText,
            (ulong)associatedData.Length * 8, (ulong)cipherText.Length * 8);
    }
    /// <summary>
    /// Absorbs A and then C, each zero-padded to 16-byte blocks, XORs in both bit lengths as
    /// big-endian 64-bit values and multiplies once more by H. A null cipherText skips its blocks
    /// but keeps the given length.
    /// </summary>
    private static byte[] HashHelper(byte[] hashKey,
                                  byte[] associatedData,
                                  byte[] cipherText,
                                  ulong associatedDataLengthInBits,
                                  ulong cipherTextLengthInBits)
    {
        byte[] state = new byte[16];
        GHASHUpdate(state, hashKey, associatedData);

        if (cipherText != null)
        {
            GHASHUpdate(state, hashKey, cipherText);
        }

        byte[] block = new byte[16];
        PutUInt64BigEndian(block, 0, associatedDataLengthInBits);
        PutUInt64BigEndian(block, 8, cipherTextLengthInBits);
        XOR(state, block);

        return GFMultiply(state, hashKey);
    }
    /// <summary>
    /// Each chunk is XORed into state and then multiplied by H; a short last chunk is zero-padded
    /// because in1 starts zeroed.
    /// </summary>
    private static void GHASHUpdate(byte[] state, byte[] hashKey, byte[] x)
    {
        for (int i = 0; i < x.Length; i += 16)
        {
            byte[] in1 = new byte[16];
            int n = Math.Min(16, x.Length - i);
            Buffer.BlockCopy(x, i, in1, 0, n);
            XOR(state, in1);
            Buffer.BlockCopy(GFMultiply(state, hashKey), 0, state, 0, state.Length);
        }
    }
    /// <summary>
    /// Works on a copy of the counter; the last partial block uses only the keystream bytes it
    /// needs.
    /// </summary>
    private static byte[] AESCTRDecrypt(byte[] key, byte[] counter, byte[] encrypted)
    {
        byte[] result = new byte[encrypted.Length];
        byte[] registered = GetBytes(counter, 0, counter.Length);
        for (int i = 0; i < encrypted.Length; i += 16)
        {
            byte[] keyStream = EncryptBlock(key, registered);
            int n = Math.Min(16, encrypted.Length - i);
            for (int j = 0; j < n; j++)
            {
                result[i + j] = (byte)(encrypted[i + j] ^ keyStream[j]);
            }

            Increment(registered);
        }

        return result;
    }
    /// <summary>
    /// ECB without padding on one 16-byte block gives the raw AES block function; a new Aes
    /// instance is created on each call.
    /// </summary>
    private static byte[] EncryptBlock(byte[] key, byte[] block)
    {
        using (var x = Aes.Create())
        {
            x.KeySize = 256;
            x.Key = key;
            x.Mode = CipherMode.ECB;
            x.BlockSize = 128;
            x.Padding = PaddingMode.None;

            using (var enc = x.CreateEncryptor())
            {
                var c = enc.TransformFinalBlock(block, 0, block.Length);

                return c;
            }
        }
    }
    /// <summary>
    /// Multiplies in GF(2^128) using GCM bit order: for each set bit of x, v is added to the
    /// result, then v is shifted right. 225 (0xE1) is the leading byte of the GCM reduction
    /// constant and is applied when a 1 bit drops off the end.
    /// </summary>
    private static byte[] GFMultiply(byte[] x, byte[] y)
    {
        byte[] result = new byte[16];
        byte[] v = GetBytes(y, 0, y.Length);
        for (int i = 0; i < 128; i++)
        {
            if (ValidBit(x, i))
            {
                XOR(result, v);
            }

            bool lastBit = (v[15] & 0x01) != 0;
            RightShift(v);
            if (lastBit)
            {
                v[0] ^= 225;
            }
        }
        return result;
    }
    /// <summary>
    /// Bit 0 is the top bit of byte 0; bitIndex 9 tests byte 1 with mask 0x40.
    /// </summary>
    private static bool ValidBit(byte[] arr, int bitIndex)
    {
        return (arr[bitIndex / 8] & (1 << 7 - bitIndex % 8)) != 0;
    }
    /// <summary>
    /// Shifts 16 bytes as one big-endian number and drops the final low bit, so GFMultiply reads
    /// that bit first.
    /// </summary>
    private static void RightShift(byte[] input)
    {
        int a = 0;
        for (int i = 0; i < input.Length; i++)
        {
            int c = input[i] & 0x01;
            input[i] = (byte)((input[i] >> 1) | (a << 7));
            a = c;
        }
    }
    private static byte[] Incremented(byte[] data)
    {
        byte[] bv = GetBytes(data, 0, data.Length);
        Increment(bv);
        return bv;
    }
    /// <summary>
    /// Increments bytes 12 to 15 as a big-endian 32-bit counter: 00 00 00 FF becomes 00 00 01 00,
    /// and FF FF FF FF wraps to zero without touching byte 11.
    /// </summary>
    private static void Increment(byte[] ivec)
    {
        for (int i = 15; i >= 12; i--)
        {
            if (++ivec[i] != 0)
            {
                break;
            }
        }
    }
    private static byte[] ByteArrayXor(byte[] three, byte[] two)
    {
        byte[] bv = GetBytes(three, 0, three.Length);
        XOR(bv, two);
        return bv;
    }
    private static void XOR(byte[] input, byte[] two)
    {
        for (int i = input.Length; --i >= 0;)
        {
            input[i] ^= two[i];
        }
    }
    /// <summary>
    /// Writes the bytes from last to first, so the value 128 gives seven zero bytes followed by
    /// 0x80.
    /// </summary>
    private static void PutUInt64BigEndian(byte[] output, int offset, ulong value)
    {
        for (int i = 7; i >= 0; --i)
        {
            output[offset + i] = (byte)value;
            value >>= 8;
        }
    }
    private static byte[] GetBytes(byte[] base64edciphertext, int startindex, int length)
    {
        byte[] result = new byte[length];
        Buffer.BlockCopy(base64edciphertext, startindex, result, 0, length);
        return result;
    }
    /// <summary>
    /// Does not stop at the first difference: the length mismatch and every byte difference are
    /// ORed into sigma, with missing bytes read as zero. A null argument gives false.
    /// </summary>
    private static bool CompareBytes(byte[] CommonG, byte[] Shifted)
    {
        if (CommonG == null || Shifted == null)
        {
            return false;
        }

        int x;
        var sigma = CommonG.Length ^ Shifted.Length;
        for (x = 0; x < Math.Max(CommonG.Length, Shifted.Length); x++)
        {
            byte UsedIV = x < CommonG.Length ? CommonG[x] : (byte)0;
            byte DynamicByte = x < Shifted.Length ? Shifted[x] : (byte)0;
            sigma |= UsedIV ^ DynamicByte;
        }

        return sigma == 0;
    }
}
