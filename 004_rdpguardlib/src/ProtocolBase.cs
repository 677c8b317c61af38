/*
 * Gives protocol subclasses a signature string, a set of one-byte message codes, and helpers that
 * pack a code byte with a UTF-8 string and unpack it again. BuildTaggedBytes and
 * TryParseTaggedString undo each other for ordinary text: the first byte is the code and any
 * remaining bytes are the text.
 */
using System.Linq;
using System.Text;

public class ProtocolBase
{
    protected static readonly string ProtocolSignature = ResourceStringTable.GetString(25327);

    /// <summary>
    /// Each code is named after its own value. Because they are static readonly rather than const,
    /// they cannot be used as switch case labels.
    /// </summary>
    protected static readonly byte Code0 = 0;
    protected static readonly byte Code1 = 1;
    protected static readonly byte Code2 = 2;
    protected static readonly byte Code3 = 3;
    protected static readonly byte Code4 = 4;
    protected static readonly byte Code5 = 5;
    protected static readonly byte Code6 = 6;
    protected static readonly byte Code7 = 7;
    protected static readonly byte Code8 = 8;
    protected static readonly byte Code9 = 9;
    protected static readonly byte Code10 = 10;
    protected static readonly byte Code11 = 11;
    protected static readonly byte Code12 = 12;
    protected static readonly byte Code13 = 13;
    protected static readonly byte Code21 = 21;
    protected static readonly byte Code22 = 22;
    protected static readonly byte Code23 = 23;
    protected static readonly byte Code24 = 24;
    protected static readonly byte Code25 = 25;
    protected static readonly byte Code26 = 26;
    protected static readonly byte Code30 = 30;
    protected static readonly byte Code31 = 31;
    protected static readonly byte Code32 = 32;
    protected static readonly byte Code33 = 33;
    protected static readonly byte Code34 = 34;
    protected static readonly byte Code40 = 40;
    protected static readonly byte Code41 = 41;
    protected static readonly byte Code42 = 42;
    protected static readonly byte Code43 = 43;
    protected static readonly byte Code50 = 50;
    protected static readonly byte Code51 = 51;
    protected static readonly byte Code52 = 52;
    protected static readonly byte Code53 = 53;
    protected static readonly byte Code54 = 54;
    protected static readonly byte Code55 = 55;
    protected static readonly byte Code56 = 56;
    protected static readonly byte Code57 = 57;
    protected static readonly byte Code60 = 60;
    protected static readonly byte Code61 = 61;
    protected static readonly byte Code62 = 62;
    protected static readonly byte Code63 = 63;
    protected static readonly byte Code64 = 64;
    protected static readonly byte Code65 = 65;
    protected static readonly byte Code66 = 66;
    protected static readonly byte Code70 = 70;
    protected static readonly byte Code71 = 71;
    protected static readonly byte Code80 = 80;
    protected static readonly byte Code81 = 81;
    protected static readonly byte Code82 = 82;
    protected static readonly byte Code90 = 90;
    protected static readonly byte Code91 = 91;
    protected static readonly byte Code92 = 92;
    protected static readonly byte Code93 = 93;
    protected static readonly byte Code94 = 94;
    protected static readonly byte Code102 = 102;
    protected static readonly byte Code110 = 110;
    protected static readonly byte Code111 = 111;
    protected static readonly byte Code120 = 120;
    protected static readonly byte Code121 = 121;
    protected static readonly byte Code140 = 140;
    protected static readonly byte Code150 = 150;

    protected static byte[] BuildTaggedBytes(byte type, string data)
    {
        // A null or empty string yields only the code byte, so the parser returns an empty string
        // in both cases.
        if (string.IsNullOrEmpty(data))
            return new byte[] { type };

        // A fresh UTF8Encoding writes no byte-order mark, so the text starts right after the code.
        // For example, code 5 with "ab" gives {5, 0x61, 0x62}.
        byte[] dataBytes = (new UTF8Encoding()).GetBytes(data);
        byte[] result = new byte[dataBytes.Length + 1];
        result[0] = type;
        System.Array.Copy(dataBytes, 0, result, 1, dataBytes.Length);

        return result;
    }

    protected static bool TryParseTaggedString(byte[] result, out byte type, out string data)
    {
        // C# requires the out values to be set on every return path, so they are set before the
        // length check. A null or empty array returns false with code 0 and an empty string.
        type = Code0;

        data = string.Empty;
        if (result == null || result.Length < 1)
            return false;
        type = result[0];
        // This encoding is created without error detection, so invalid UTF-8 bytes become U+FFFD
        // instead of throwing. A one-byte array gives an empty string.
        data = (new UTF8Encoding()).GetString(result.Skip(1).ToArray());

        return true;
    }
}
