using System;
using System.Security.Cryptography;

static class CipherDispatcher
{
    /// <summary>
    /// Decrypts a given string with the cipher selected by the switch.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="key"></param>
    /// <param name="AlgorithmSwitch">1 for StringCipher, 2 for Rijndael, 3 for DES, 4 for AES-GCM, anything else for the authenticated cipher</param>
    /// <returns>Decrypted string or null in case of a cryptography or overflow error.</returns>
    public static string Decrypt(string input, string key, int AlgorithmSwitch)
    {
        string result;
        try
        {
            if (1 == AlgorithmSwitch)
            {
                result = StringCipher.Decrypt(input, key);
            }
            else if (2 == AlgorithmSwitch)
            {
                result = RijndaelStringDecryptor.Decrypt(input, key);
            }
            else if (3 == AlgorithmSwitch)
            {
                result = DesStringDecryptor.Decrypt(input, key);
            }
            else if (4 == AlgorithmSwitch)
            {
                result = AesGcmDecryptor.Decrypt(input, key);
            }
            else
            {
                // Every value other than 1 to 4, including zero and negatives, selects the
                // authenticated cipher, so there is no invalid switch.
                result = AuthenticatedCipher.Decrypt(input, key);
            }
        }
        catch (CryptographicException)
        {
            // Cryptographic failures yield null rather than throwing, so callers must check for
            // null.
            result = null;
        }
        catch (OverflowException)
        {
            result = null;
        }
        catch (Exception)
        {
            // Any other exception propagates unchanged.
            throw;
        }
        return result;
    }
}
