/*
 * Turns a string into a base64 envelope and back, using password-based AES-GCM built from raw AES
 * block calls. EncryptString draws a fresh random salt and 16-byte nonce and derives a 32-byte key
 * with PBKDF2 at 10000 iterations. GcmEncrypt then runs counter mode and computes a tag over the
 * salt, used as associated data, and the ciphertext. DecryptString splits the envelope at fixed
 * offsets, re-derives the key from the stored salt, and lets GcmDecrypt check the tag before
 * decrypting. The helpers below work on 16-byte blocks, either in place or on fresh copies, and
 * share no state.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Configuration
{
	/** Application-layer secret encryption: AES-256 in Galois/Counter mode with PBKDF2 key derivation. */
	static class StringCipher
	{
		/** Encrypts plaintext with password; base64(salt||nonce||ct||tag) */
		public static string EncryptString(string plain, string pass)
		{
			if (string.IsNullOrEmpty(plain) || string.IsNullOrEmpty(pass)) { return string.Empty; }
			byte[] salt = GenerateRandomBytes(16);
			byte[] nonce = GenerateRandomBytes(16);
			byte[] tag;
			byte[] ct;
			// The salt is passed as associated data, so it is covered by the tag. Encrypting
			// "hello" (5 UTF-8 bytes) gives a 16+16+5+16 = 53-byte envelope, which is 72 base64
			// characters.
			GcmEncrypt(DeriveKey(pass, salt), nonce, salt, Encoding.UTF8.GetBytes(plain), out ct, out tag);
			using (var ms = new MemoryStream())
			{
				ms.Write(salt, 0, salt.Length);
				ms.Write(nonce, 0, nonce.Length);
				ms.Write(ct, 0, ct.Length);
				ms.Write(tag, 0, tag.Length);
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		/** Decrypts base64(salt||nonce||ct||tag) with password; null on wrong password or corruption */
		public static string DecryptString(string b64, string pass)
		{
			// Empty input yields an empty string, while malformed input yields null, so callers
			// can tell the two apart.
			if (string.IsNullOrEmpty(b64) || string.IsNullOrEmpty(pass)) { return string.Empty; }
			byte[] all;
			try { all = Convert.FromBase64String(b64); } catch (FormatException) { return null; }
			// minimum envelope: salt(16) + nonce(16) + tag(16)
			if (all.Length < 48) { return null; }

			byte[] salt = CopyRange(all, 0, 16);
			byte[] nonce = CopyRange(all, 16, 16);
			byte[] tag = CopyRange(all, all.Length - 16, 16);
			// The ciphertext is whatever lies between the 32-byte header and the 16-byte tag. A
			// 48-byte envelope gives ctLen 0 and decrypts to an empty string if its tag matches.
			int ctLen = all.Length - 16 - 16 - 16;
			byte[] ct = CopyRange(all, 32, ctLen);           // salt 16 + nonce 16 = 32
			byte[] pt;
			byte[] key;
			try { key = DeriveKey(pass, salt); } catch (OverflowException) { return null; } // a password character above 255 -> reject
			if (!GcmDecrypt(key, nonce, salt, ct, tag, out pt)) { return null; } // wrong password or tampering -> reject
			return Encoding.UTF8.GetString(pt);
		}

		// ---- key derivation ----
		private static byte[] DeriveKey(string pass, byte[] salt)
		{
			using (var pbk = new Rfc2898DeriveBytes(PasswordToBytes(pass), salt, 10000))
			{
				return pbk.GetBytes(32);
			}
		}

		/** Converts a password string to bytes, one byte per character. */
		private static byte[] PasswordToBytes(string pass)
		{
			int add;
			byte[] pk = new byte[pass.Length];
			// Convert.ToByte throws OverflowException for any char above 255, so only passwords in
			// that range derive a key.
			for (add = (0); add < (pass.Length); add++) { pk[add] = Convert.ToByte(pass[add]); }
			return pk;
		}

		// ---- AES-256-GCM raw primitives ----
		private static void GcmEncrypt(byte[] key, byte[] nonce, byte[] ad, byte[] pt, out byte[] ct, out byte[] tag)
		{
			// H, the hash subkey, is AES of the all-zero block, and it is the multiplier for every
			// GHASH step.
			byte[] zero = EncryptBlock(key, new byte[16]);                 // AES-256(key, 0^128)
			byte[] j0 = ComputeInitialCounter(zero, nonce);
			// Counter mode starts at j0 + 1 because j0 itself is kept to mask the tag.
			ct = CounterModeTransform(key, IncrementedCopy(j0), pt);
			byte[] masked = ComputeAuthHash(zero, ad, ct);
			tag = XorCopy(EncryptBlock(key, j0), masked);
		}

		/** True on valid tag, false otherwise. Tag is ALWAYS verified before any plaintext leaves this function. */
		private static bool GcmDecrypt(byte[] key, byte[] nonce, byte[] ad, byte[] ct, byte[] tag, out byte[] pt)
		{
			byte[] zero = EncryptBlock(key, new byte[16]);
			byte[] j0 = ComputeInitialCounter(zero, nonce);
			byte[] masked = ComputeAuthHash(zero, ad, ct);
			byte[] expected = XorCopy(EncryptBlock(key, j0), masked);
			if (!ConstantTimeEquals(tag, expected))
			{
				pt = null;
				return false;
			}
			// Decryption reuses CounterModeTransform, since XOR with the same keystream undoes
			// encryption.
			pt = CounterModeTransform(key, IncrementedCopy(j0), ct);
			return true;
		}

		/** Pre-counter block: nonce || 0^31 || 1 for 12-byte nonces, otherwise GHASH(pad(nonce) || 0^64 || len(nonce)_64). */
		private static byte[] ComputeInitialCounter(byte[] zero, byte[] x)
		{
			// With a 16-byte nonce the GHASH branch runs: the nonce is hashed, then a block is
			// hashed with 0 in its first 8 bytes and 128, the nonce bit length, in its last 8.
			if (12 == x.Length)
			{
				byte[] j0 = new byte[16];
				Buffer.BlockCopy(x, 0, j0, 0, x.Length);
				j0[15] = 1;
				return j0;
			}
			return GHash(zero, x, null, 0, (ulong)x.Length * 8);
		}

		/** GHASH(ad-pad || ct-pad || len(ad)_64 || len(ct)_64). */
		private static byte[] ComputeAuthHash(byte[] zero, byte[] ad, byte[] ct)
		{
			return GHash(zero, ad, ct, (ulong)ad.Length * 8, (ulong)ct.Length * 8);
		}

		private static byte[] GHash(byte[] zero, byte[] x, byte[] y, ulong xByteSize8, ulong yByteSize8)
		{
			// sx accumulates the GHASH state. Each 16-byte chunk is XORed in and multiplied by H,
			// and a final length block carries both input lengths in bits.
			byte[] sx = new byte[16];
			GHashUpdate(sx, zero, x);
			if (null != y) { GHashUpdate(sx, zero, y); }
			byte[] buf = new byte[16];
			WriteUInt64BigEndian(buf, 0, xByteSize8);
			WriteUInt64BigEndian(buf, 8, yByteSize8);
			XorInPlace(sx, buf);
			return GaloisMultiply(sx, zero);
		}

		private static void GHashUpdate(byte[] sx, byte[] zero, byte[] x)
		{
			for (int add = (0); add < (x.Length); add += 16)
			{
				int length;
				byte[] dc = new byte[16];
				// A short final chunk is zero-padded by the fresh dc buffer. For example, 20 bytes
				// give one full block and one block with 4 data bytes and 12 zeros.
				length = Math.Min(16, x.Length - add);
				Buffer.BlockCopy(x, add, dc, 0, length);
				XorInPlace(sx, dc);
				Buffer.BlockCopy(GaloisMultiply(sx, zero), 0, sx, 0, sx.Length);
			}
		}

		private static byte[] CounterModeTransform(byte[] aesKey, byte[] counter, byte[] pk)
		{
			var ar = new byte[pk.Length];
			// Working on a copy leaves the caller's counter block untouched.
			byte[] key = CopyRange(counter, 0, counter.Length);
			for (int add = (0); add < (pk.Length); add += 16)
			{
				int length;
				byte[] k;
				length = Math.Min(16, pk.Length - add);
				k = EncryptBlock(aesKey, key);
				// Only as many keystream bytes as remain are used, so the output length equals the
				// input length with no padding.
				for (int res = (0); res < (length); res++) { ar[add + res] = (byte)(pk[add + res] ^ k[res]); }
				IncrementCounter(key);
			}
			return ar;
		}

		private static byte[] EncryptBlock(byte[] key, byte[] plainBlock)
		{
			using (var aes = Aes.Create())
			{
				aes.KeySize = 256;
				aes.BlockSize = 128;
				aes.Key = key;
				// ECB without padding on one 16-byte block is the bare AES block function. The key
				// must be 32 bytes to match KeySize 256.
				aes.Mode = CipherMode.ECB;
				aes.Padding = PaddingMode.None;
				using (var ed = aes.CreateEncryptor())
				{
					return ed.TransformFinalBlock(plainBlock, 0, plainBlock.Length);
				}
			}
		}

		// Multiplication in GF(2^128) with the GCM bit order (bit 0 is the most significant bit of byte 0).
		private static byte[] GaloisMultiply(byte[] x, byte[] y)
		{
			byte[] add = new byte[16];
			byte[] v = CopyRange(y, 0, y.Length);
			// Shift-and-add over the 128 bits of x: v is multiplied by x once per round. A bit
			// shifted out of v[15] is reduced by XORing 225 into v[0], the GCM reduction constant.
			for (int res = 0; res < 128; res++)
			{
				bool ar;
				if (GetBit(x, res)) { XorInPlace(add, v); }
				ar = (v[15] & 1) != 0;
				ShiftRightOneBit(v);
				if (ar) { v[0] ^= 225; }
			}
			return add;
		}

		/// <summary>
		/// Bit ds counts from the most significant bit, so ds 10 reads byte 1 with mask 0x20.
		/// </summary>
		private static bool GetBit(byte[] data, int ds) { return (data[ds / 8] & (1 << (7 - (ds % 8)))) != 0; }

		private static void ShiftRightOneBit(byte[] data)
		{
			int hash = 0;
			for (int add = 0; add < data.Length; add++)
			{
				int adresult = data[add] & 1;
				// The low bit of each byte carries into the high bit of the next, moving the whole
				// 128-bit value toward byte 15.
				data[add] = (byte)((data[add] >> 1) | (hash << 7));
				hash = (int)adresult;
			}
		}

		private static byte[] IncrementedCopy(byte[] s)
		{
			byte[] inc32 = CopyRange(s, 0, s.Length);
			IncrementCounter(inc32);
			return inc32;
		}

		private static void IncrementCounter(byte[] s)
		{
			// Only the last four bytes form a big-endian 32-bit counter, which wraps without
			// touching bytes 0 to 11. For example, ...00 00 00 FF becomes ...00 00 01 00.
			for (int add = 15; add >= 12; add--) { s[add]++; if (s[add] != 0) { break; } }
		}

		private static byte[] XorCopy(byte[] s, byte[] mask)
		{
			byte[] hash = CopyRange(s, 0, s.Length);
			XorInPlace(hash, mask);
			return hash;
		}

		private static void XorInPlace(byte[] s, byte[] mask)
		{
			for (int add = (0); add < (s.Length); add++) { s[add] ^= mask[add]; }
		}

		private static void WriteUInt64BigEndian(byte[] s, int ds, ulong hash)
		{
			// Writes the most significant byte first, so a value of 40 puts 0x28 in s[ds+7] and
			// zeros before it.
			for (int add = 7; add >= 0; add--) { s[ds + add] = (byte)hash; hash >>= 8; }
		}

		private static byte[] CopyRange(byte[] s, int ds, int hash)
		{
			byte[] hash2 = new byte[hash];
			Buffer.BlockCopy(s, ds, hash2, 0, hash);
			return hash2;
		}

		private static byte[] GenerateRandomBytes(int byteSize)
		{
			var key = new byte[byteSize];
			using (var key2 = RandomNumberGenerator.Create()) { key2.GetBytes(key); }
			return key;
		}

		/** Constant-time byte equality: no short-circuit on match position */
		private static bool ConstantTimeEquals(byte[] x, byte[] y)
		{
			if ((null == x || null == y)) { return false; }
			// A length mismatch makes hash nonzero, and the shorter array is compared as if
			// zero-padded, so the loop runs to the end wherever the bytes differ.
			int hash = x.Length ^ y.Length;
			for (int add = 0; add < Math.Max(x.Length, y.Length); add++)
			{
				byte result = add < x.Length ? x[add] : (byte)0;
				byte pk = add < y.Length ? y[add] : (byte)0;
				hash |= result ^ pk;
			}
			return 0 == hash;
		}
	}
}
