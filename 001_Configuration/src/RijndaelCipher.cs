using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Configuration
{
	internal static class RijndaelCipher
	{
		/// <summary>
		/// An array of bytes which adds unpredictibility to the encrypted value
		/// </summary>
		private static readonly byte[] Salt = Encoding.ASCII.GetBytes("safhewaplrkiadkvmcaawoajdsnawejforjlsssdlfomaswsfaerjawleotomxlorwefwomrxlwamfroefemslfvjmadifeowkfljcems");

		/// <summary>
		/// Encrypts the data
		/// </summary>
		/// <param name="text">The text to encryt</param>
		/// <param name="password">The password for the encryption</param>
		/// <returns>The encrypted value, base 64 encoded</returns>
		public static string EncryptRijndael(string text, string password)
		{
			// Empty strings also throw ArgumentNullException, unlike DesCipher, which returns an
			// empty string.
			if (string.IsNullOrEmpty(text))
				throw new ArgumentNullException("text");
			if (string.IsNullOrEmpty(password))
				throw new ArgumentNullException("password");

			string encrypted = null;
			using (Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, Salt))
			using (RijndaelManaged algorithm = new RijndaelManaged())
			{
				// RijndaelManaged defaults to a 256-bit key, so 256 / 8 = 32 bytes are derived
				// from the password and Salt.
				algorithm.Key = deriveBytes.GetBytes(algorithm.KeySize / 8);
				// Each provider instance creates its own IV, so repeated calls with the same text
				// differ. The IV is written into the output for DecryptRijndael.
				using (ICryptoTransform encryptor = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV))
				using (MemoryStream ms = new MemoryStream())
				{
					// Output layout is a 4-byte IV length in BitConverter byte order, then the IV,
					// then the ciphertext. The IV is 16 bytes, so the header is 20 bytes.
					// ReadByteArray depends on this layout.
					ms.Write(BitConverter.GetBytes(algorithm.IV.Length), 0, sizeof(int));
					ms.Write(algorithm.IV, 0, algorithm.IV.Length);
					using (CryptoStream stream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
					{
						// Encoding.Default is used both here and when decrypting. The two must
						// match for text to round-trip.
						byte[] inBytes = Encoding.Default.GetBytes(text);
						stream.Write(inBytes, 0, inBytes.Length);
						stream.FlushFinalBlock();
					}
					encrypted = Convert.ToBase64String(ms.ToArray());
				}
			}

			return encrypted;
		}

		/// <summary>
		/// Dycreypts the data
		/// </summary>
		/// <param name="encryptedText">The text to dycrypt, base 64 encoded</param>
		/// <param name="password">The password to use for the dycryption</param>
		/// <returns>The dencrypted value</returns>
		public static string DecryptRijndael(string encryptedText, string password)
		{
			if (string.IsNullOrEmpty(encryptedText))
				throw new ArgumentNullException("encryptedText");
			if (string.IsNullOrEmpty(password))
				throw new ArgumentNullException("password");

			string decrypted = null;
			using (Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, Salt))
			using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(encryptedText)))
			using (RijndaelManaged algorithm = new RijndaelManaged())
			{
				algorithm.Key = deriveBytes.GetBytes(algorithm.KeySize / 8);
				// Reads the length-prefixed IV and leaves the stream at the first ciphertext byte.
				algorithm.IV = ReadByteArray(ms);
				// A wrong password or altered data usually throws a CryptographicException on the
				// final block.
				using (ICryptoTransform decryptor = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV))
					decrypted = new StreamReader(new CryptoStream(ms, decryptor, CryptoStreamMode.Read), Encoding.Default).ReadToEnd();
			}

			return decrypted;
		}

		/// <summary>
		/// Reads the initialization vector from the beginning of the strem
		/// </summary>
		/// <param name="s">The stream to read from</param>
		/// <returns>The initialization vector</returns>
		private static byte[] ReadByteArray(Stream s)
		{
			byte[] rawLength = new byte[sizeof(int)];
			if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
				throw new SystemException("The stream does not contain data enough for an array length");

			// The length is read from the input. A negative value makes this allocation throw.
			byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
			if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
				throw new SystemException("The stream does not contain enough data for your item");

			return buffer;
		}
	}
}
