/*
 * Encrypts and decrypts strings with a passphrase, choosing one of five schemes by a version
 * number. CipherRouter sends versions 1 to 4 to their own classes and every other value to
 * AesHmacCipher, and on decryption turns CryptographicException and OverflowException into a null
 * result. AesHmacCipher derives an AES-256-CBC key and an HMAC-SHA256 key from the passphrase with
 * PBKDF2, encrypts, packs the parameters and ciphertext into a framed binary body, appends a
 * 32-byte HMAC of that body and returns Base64. Its Decrypt reverses this, checking the frame and
 * the tag before any AES decryption is attempted.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

internal static class CipherRouter
{
    public static string Encrypt(string pt, string pass, int v)
    {
        if (v == 1) return CipherVariantOne.Encrypt(pt, pass);
        if (v == 2) return CipherVariantTwo.Encrypt(pt, pass);
        if (v == 3) return CipherVariantThree.Encrypt(pt, pass);
        if (v == 4) return AesGcmCrypto.Encrypt(pt, pass);
        // Any v other than 1 to 4, including zero or negative values, falls through to the AES-CBC
        // plus HMAC scheme.
        return AesHmacCipher.Encrypt(pt, pass);
    }
    /// <summary>
    /// Returns null when the chosen scheme throws a cryptographic or overflow error, so callers
    /// must treat null as a failed decryption; other exceptions propagate unchanged.
    /// </summary>
    public static string Decrypt(string ct, string pass, int v)
    {
        try
        {
            if (v == 1) return CipherVariantOne.Decrypt(ct, pass);
            if (v == 2) return CipherVariantTwo.Decrypt(ct, pass);
            if (v == 3) return CipherVariantThree.Decrypt(ct, pass);
            if (v == 4) return AesGcmCrypto.Decrypt(ct, pass);
            return AesHmacCipher.Decrypt(ct, pass);
        }
        catch (CryptographicException) { return null; }
        catch (OverflowException) { return null; }
        catch (Exception) { throw; }
    }
}

internal static class AesHmacCipher
{
    /// <summary>
    /// Written first in every body and compared on parse; its length decides how many bytes
    /// TryParsePayload reads back as the marker.
    /// </summary>
    private static readonly byte[] MagicHeader = Encoding.ASCII.GetBytes(ResourceStrings.Lookup(62658));

    /// <summary>
    /// The count is stored in each payload and Decrypt uses the stored value, so payloads made with
    /// another count still decrypt while it stays within 1 to 1,000,000.
    /// </summary>
    private const int Pbkdf2Iterations = 10000;

    public static string Encrypt(string plaintext, string passphrase)
    {
        // A null or empty plaintext or passphrase yields an empty string rather than a payload.
        if (string.IsNullOrEmpty(plaintext) || string.IsNullOrEmpty(passphrase)) return string.Empty;
        // A fresh random salt and IV per call make two encryptions of the same text differ.
        byte[] salt = RandomBytes(16);
        byte[] iv = RandomBytes(16);
        DeriveKeys(passphrase, salt, Pbkdf2Iterations, out byte[] kA, out byte[] kH);
        byte[] iA = EncryptAes(Encoding.UTF8.GetBytes(plaintext), kA, iv);
        // Tag length 32 is recorded to match the HMAC-SHA256 output size that the parser insists
        // on.
        byte[] bodyP = BuildPayload(Pbkdf2Iterations, salt, iv, iA, 32);
        using (HMACSHA256 hm = new HMACSHA256(kH))
        {
            // The tag covers header, salt, IV and ciphertext, so a change to any stored parameter
            // is detected.
            byte[] hmD = hm.ComputeHash(bodyP);
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(bodyP, 0, bodyP.Length);
                ms.Write(hmD, 0, hmD.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }

    public static string Decrypt(string ct, string pass)
    {
        if (string.IsNullOrEmpty(ct) || string.IsNullOrEmpty(pass)) return string.Empty;
        byte[] bin;
        try { bin = Convert.FromBase64String(ct); }
        catch (FormatException) { return null; }

        // hmac receives the offset where the tag starts, which is also the length of the
        // authenticated body.
        if (!TryParsePayload(bin, out int iter, out byte[] s, out byte[] iv, out byte[] cnSt, out byte[] hmSt, out int hmac))
            return null;

        DeriveKeys(pass, s, iter, out byte[] kEnc, out byte[] kMac);
        byte[] cmp;
        // Recomputes the tag over the same leading bytes that Encrypt hashed.
        using (HMACSHA256 hm = new HMACSHA256(kMac))
            cmp = hm.ComputeHash(bin, 0, hmac);

        // The tag is checked first, so altered ciphertext never reaches the CBC decryptor.
        if (!ConstantTimeEquals(hmSt, cmp)) return null;
        string pt = null;
        // A padding failure after a valid tag leaves pt null.
        try { pt = Encoding.UTF8.GetString(DecryptAes(cnSt, kEnc, iv)); }
        catch (CryptographicException) { }
        return pt;
    }

    private static byte[] BuildPayload(int iter, byte[] salt, byte[] iv, byte[] cnSt, int tagLen)
    {
        byte[] outVal = null;
        using (MemoryStream ms = new MemoryStream())
        using (BinaryWriter bl = new BinaryWriter(ms))
        {
            bl.Write(MagicHeader);
            // Two format bytes, both 1, that TryParsePayload requires.
            bl.Write((byte)1);
            bl.Write((byte)1);
            // Each int is written as 4 little-endian bytes. For a 5-byte plaintext, which PKCS7
            // pads to 16 bytes, the body is header + 2 + 20 + 16 + 16 + 16 bytes, followed by 32
            // tag bytes.
            bl.Write(iter);
            bl.Write(salt.Length);
            bl.Write(iv.Length);
            bl.Write(cnSt.Length);
            bl.Write(tagLen);
            bl.Write(salt);
            bl.Write(iv);
            bl.Write(cnSt);
            bl.Flush();
            outVal = ms.ToArray();
        }
        return outVal;
    }

    private static bool TryParsePayload(byte[] payload, out int iter, out byte[] s, out byte[] iv, out byte[] cs, out byte[] st, out int hl)
    {
        iter = 0; s = null; iv = null; cs = null; st = null; hl = 0;
        try
        {
            using (MemoryStream ms = new MemoryStream(payload))
            using (BinaryReader br = new BinaryReader(ms))
            {
                // The marker is checked before any length field is trusted.
                if (!ConstantTimeEquals(br.ReadBytes(MagicHeader.Length), MagicHeader)) return false;
                if (br.ReadByte() != 1) return false;
                if (br.ReadByte() != 1) return false;
                iter = br.ReadInt32();
                int sl = br.ReadInt32();
                int ivl = br.ReadInt32();
                int cl = br.ReadInt32();
                int hl_val = br.ReadInt32();
                // The iteration bounds cap the PBKDF2 work a payload can ask for, and the fixed
                // salt, IV and tag sizes match what Encrypt writes.
                if (iter <= 0) return false;
                if (iter > 1000000) return false;
                if (sl != 16) return false;
                if (ivl != 16) return false;
                if (cl <= 0) return false;
                if (hl_val != 32) return false;
                s = br.ReadBytes(sl);
                iv = br.ReadBytes(ivl);
                cs = br.ReadBytes(cl);
                // ReadBytes returns fewer bytes at end of stream instead of throwing, so each
                // length is rechecked.
                if (s.Length != sl) return false;
                if (iv.Length != ivl) return false;
                if (cs.Length != cl) return false;
                // The position after the ciphertext marks where the tag begins and becomes the
                // authenticated length.
                hl = checked((int)ms.Position);
                st = br.ReadBytes(hl_val);
                if (st.Length != hl_val) return false;
                // Any bytes after the tag make the payload invalid.
                return ms.Position == ms.Length;
            }
        }
        catch (EndOfStreamException) { return false; }
        catch (IOException) { return false; }
        catch (OverflowException) { return false; }
    }

    private static void DeriveKeys(string p, byte[] s, int it, out byte[] k1, out byte[] k2)
    {
        using (Rfc2898DeriveBytes r = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(p), s, it, HashAlgorithmName.SHA256))
        {
            // The first 32 bytes become the AES key and the last 32 the HMAC key, so the two keys
            // share no bytes.
            byte[] mat = r.GetBytes(64);
            k1 = new byte[32];
            k2 = new byte[32];
            Buffer.BlockCopy(mat, 0, k1, 0, k1.Length);
            Buffer.BlockCopy(mat, k1.Length, k2, 0, k2.Length);
        }
    }

    private static byte[] EncryptAes(byte[] pt, byte[] key, byte[] iv)
    {
        byte[] c2 = null;
        using (Aes aes = Aes.Create())
        {
            aes.KeySize = 256; aes.Mode = CipherMode.CBC; aes.BlockSize = 128; aes.Key = key; aes.IV = iv; aes.Padding = PaddingMode.PKCS7;
            using (ICryptoTransform tx = aes.CreateEncryptor())
            using (MemoryStream ms = new MemoryStream())
            using (CryptoStream cs = new CryptoStream(ms, tx, CryptoStreamMode.Write))
            {
                cs.Write(pt, 0, pt.Length); cs.FlushFinalBlock(); c2 = ms.ToArray();
            }
        }
        return c2;
    }

    private static byte[] DecryptAes(byte[] ct, byte[] key, byte[] iv)
    {
        using (Aes aes = Aes.Create())
        {
            aes.KeySize = 256; aes.Mode = CipherMode.CBC; aes.BlockSize = 128; aes.Key = key; aes.IV = iv; aes.Padding = PaddingMode.PKCS7;
            using (ICryptoTransform tx = aes.CreateDecryptor())
            using (MemoryStream ms = new MemoryStream(ct))
            using (CryptoStream cs = new CryptoStream(ms, tx, CryptoStreamMode.Read))
            using (MemoryStream ml = new MemoryStream())
            {
                // Bad padding surfaces as a CryptographicException during this copy.
                cs.CopyTo(ml); return ml.ToArray();
            }
        }
    }

    private static byte[] RandomBytes(int n)
    {
        byte[] b = new byte[n];
        using (RandomNumberGenerator r = RandomNumberGenerator.Create())
            r.GetBytes(b);
        return b;
    }

    /// <summary>
    /// Runs over the longer length without stopping early; the shorter array reads as zeros and a
    /// length mismatch already makes diff nonzero, e.g. lengths 2 and 3 give 2^3 = 1, so the result
    /// is false.
    /// </summary>
    private static bool ConstantTimeEquals(byte[] x, byte[] y)
    {
        if (x == null || y == null) return false;
        int diff = x.Length ^ y.Length;
        int max = Math.Max(x.Length, y.Length);
        for (int j = 0; j < max; j++)
        {
            byte xb = j < x.Length ? x[j] : (byte)0;
            byte yb = j < y.Length ? y[j] : (byte)0;
            diff |= xb ^ yb;
        }
        return diff == 0;
    }
}
