/*
 * Encrypts and decrypts text with Rijndael, deriving both key and IV from the given key string and
 * moving ciphertext as base 64. A round trip works only because both methods build the same salt
 * and draw the derived bytes in the same order. Empty input gives null, and decryption also gives
 * null on a cryptographic failure or an empty result.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Configuration
{
	internal static class PasswordCipher
	{
		/// <summary>
		/// Encrypts the text.
		/// </summary>
		/// <param name="toEncrypt">The text to encrypt.</param>
		/// <param name="key">The key.</param>
		/// <returns>An encrypted message, base 64 encoded</returns>
		public static string EncryptWithPassword(string toEncrypt, string key)
		{
			if (string.IsNullOrEmpty(toEncrypt) || string.IsNullOrEmpty(key))
				return null;

			byte[] keyArray = null;
			byte[] bToEncrypt = Encoding.Unicode.GetBytes(toEncrypt);

			using (RijndaelManaged rijndael = new RijndaelManaged())
			{
				// The salt is the ASCII digits of the key's length, so a key like "abcdef" (length
				// 6) gives the one-byte salt "6".
				keyArray = Encoding.ASCII.GetBytes(key.Length.ToString());

				// The first 32 derived bytes become the key and the next 16 the IV, so swapping
				// these calls breaks decryption.
				using (PasswordDeriveBytes pdb = new PasswordDeriveBytes(key, keyArray))
				using (ICryptoTransform cTransform = rijndael.CreateEncryptor(pdb.GetBytes(32), pdb.GetBytes(16)))
				using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
				{
					CryptoStream cs = new CryptoStream(ms, cTransform, CryptoStreamMode.Write);
					cs.Write(bToEncrypt, 0, bToEncrypt.Length);
					cs.FlushFinalBlock();
					return Convert.ToBase64String(ms.ToArray());
				}
			}
		}

		/// <summary>
		/// Decryptes the text
		/// </summary>
		/// <param name="toDecrypt">The text to decrypt</param>
		/// <param name="key">The key</param>
		/// <returns>The text in plain text</returns>
		public static string DecryptWithPassword(string toDecrypt, string key)
		{
			try
			{
				if (string.IsNullOrEmpty(toDecrypt) || string.IsNullOrEmpty(key))
					return null;

				byte[] keyArray = null;
				byte[] bToDecrypt = Convert.FromBase64String(toDecrypt);
				using (RijndaelManaged rijndael = new RijndaelManaged())
				{
					keyArray = Encoding.ASCII.GetBytes(key.Length.ToString());
					using (PasswordDeriveBytes pdb = new PasswordDeriveBytes(key, keyArray))
					using (ICryptoTransform cTransform = rijndael.CreateDecryptor(pdb.GetBytes(32), pdb.GetBytes(16)))
					using (MemoryStream ms = new MemoryStream(bToDecrypt))
					{
						CryptoStream cs = new CryptoStream(ms, cTransform, CryptoStreamMode.Read);
						// Padded plaintext is never longer than its ciphertext, so this buffer
						// always fits.
						byte[] decrypted = new byte[bToDecrypt.Length];
						int decryptedCount = 0;
						int read;
						// Read may return fewer bytes than asked for, so this loops until the
						// stream is exhausted or the buffer is full.
						while (decryptedCount < decrypted.Length && (read = cs.Read(decrypted, decryptedCount, decrypted.Length - decryptedCount)) > 0)
							decryptedCount += read;
						return (decryptedCount > 0 ? Encoding.Unicode.GetString(decrypted, 0, decryptedCount) : null);
					}
				}
			}
			catch (CryptographicException)
			{
				// A wrong key usually surfaces here as a padding error.
				return null;
			}
		}
	}
}
