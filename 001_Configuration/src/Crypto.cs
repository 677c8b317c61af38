using System;

namespace Configuration
{
    /// <summary>
    /// Decrypts a legacy encrypted settings file by its format version: 1 password cipher,
    /// 2 Rijndael, 3 DES, 4 AES-GCM.
    /// </summary>
    internal static class Crypto
    {
        public static string ali(string content, string key, int version)
        {
            switch (version)
            {
                case 1: return PasswordCipher.DecryptWithPassword(content, key);
                case 2: return RijndaelCipher.DecryptRijndael(content, key);
                case 3: return DesCipher.DecryptDes(content, key);
                case 4: return StringCipher.DecryptString(content, key);
                default: throw new NotSupportedException(version.ToString());
            }
        }
    }
}
