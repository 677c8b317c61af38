/*
 * Reads a framed stream and returns its payload as a MemoryStream rewound to the start.
 * DecryptStream unmasks a header to get flags, an algorithm id and key material, builds the cipher
 * through CreateAlgorithm, then decrypts, hands the data to SecretTable.cy, or copies it as is,
 * depending on the flags.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

internal sealed class StreamDecryptor
{
    public static Stream DecryptStream(Stream input)
    {
        BinaryReader reader = new System.IO.BinaryReader(input);
        // BinaryReader reads little-endian: a 2-byte header length, the header, a 1-byte IV
        // length, the IV, then the payload.
        int headerLength = reader.ReadUInt16();
        byte[] header = new byte[headerLength];
        reader.Read(header, 0, headerLength);
        int ivLength = reader.ReadByte();
        byte[] iv = new byte[ivLength];
        reader.Read(iv, 0, iv.Length);
        // XOR with the IV repeated: with a 4-byte IV, header byte 9 uses iv[1]. A zero IV length
        // and a non-empty header throw DivideByZeroException.
        for (int index = 0; index < headerLength; index++)
        {
            header[index] = (byte)(header[index] ^ iv[index % ivLength]);
        }

        byte flags = 0;
        SymmetricAlgorithm algorithm = null;
        using (BinaryReader headerReader = new BinaryReader(new MemoryStream(header, false)))
        {
            headerReader.ReadString();
            flags = headerReader.ReadByte();
            byte algorithmId = headerReader.ReadByte();
            byte keyOffset = headerReader.ReadByte();
            int keyLength = headerReader.ReadByte();
            byte[] key = new byte[keyLength];
            headerReader.Read(key, 0, keyLength);
            if (keyOffset < 64)
            {
                headerReader.Read(key, 0, keyLength);
            }
            else
            {
                // Offsets of 64 or more take the key from the assembly's public key, keyOffset +
                // 12 bytes in: offset 64 and length 16 copy bytes 76 to 91.
                byte[] publicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
                if (publicKey == null)
                {
                    throw new InvalidOperationException();
                }
                Buffer.BlockCopy(publicKey, keyOffset + 12, key, 0, keyLength);
            }
            // An unknown id yields null, so the IV assignment then throws NullReferenceException.
            algorithm = CreateAlgorithm(algorithmId);
            algorithm.IV = iv;
            algorithm.Key = key;
        }

        MemoryStream output = new MemoryStream();
        // Bit 2 decrypts the rest of the underlying stream; bit 1 then routes the plaintext
        // through SecretTable.cy.
        if ((flags & 2) != 0)
        {
            using (CryptoStream cryptoStream = new CryptoStream(reader.BaseStream, algorithm.CreateDecryptor(), CryptoStreamMode.Read))
            {
                CopyStream(cryptoStream, output);
            }
            if ((flags & 1) != 0)
            {
                output.Position = 0L;
                MemoryStream unpacked = new MemoryStream();
                SecretTable.cy(output, unpacked);
                output = unpacked;
            }
        }
        else if (flags == 1)
        {
            // Without bit 2, only flags of exactly 1 go here; any other value, e.g. 4, copies
            // unchanged.
            SecretTable.cy(reader.BaseStream, output);
        }
        else
        {
            CopyStream(reader.BaseStream, output);
        }
        output.Position = 0L;
        return output;
    }

    public static SymmetricAlgorithm CreateAlgorithm(byte algorithmId)
    {
        return ResolveAlgorithm(algorithmId);
    }

    /// <summary>
    /// Each call returns a new instance for ids 1 to 6, and null for any other id.
    /// </summary>
    private static SymmetricAlgorithm ResolveAlgorithm(byte algorithmId)
    {
        switch (algorithmId)
        {
        case 1:
            return DES.Create();
        case 2:
            return Aes.Create();
        case 3:
            return TripleDES.Create();
        case 4:
            return Rijndael.Create();
        case 5:
            return RC2.Create();
        case 6:
            return new sw();
        default:
            return null;
        }
    }

    /// <summary>
    /// Copies 4096-byte chunks until Read returns 0, and closes neither stream.
    /// </summary>
    public static void CopyStream(Stream source, Stream destination)
    {
        byte[] buffer = new byte[4096];
        while (true)
        {
            int count = source.Read(buffer, 0, buffer.Length);
            if (count <= 0)
            {
                break;
            }
            destination.Write(buffer, 0, count);
        }
    }

    static StreamDecryptor()
    {
    }
}
