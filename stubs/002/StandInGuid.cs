// Exists because the hidden GUID texts read as placeholders under the string-table stand-in: the code
// builds its firewall provider, sub-layer, component and audit-category GUIDs with
// `new Guid(StringTable.bj(n))`, and the stand-in's "s" + id is no GUID. From returns the GUID when the
// text is one, otherwise a stable GUID derived from the text (MD5 of its UTF-8 bytes), so each number
// still stands for one distinct GUID.
using System;
using System.Security.Cryptography;
using System.Text;

internal static class StandInGuid
{
    public static Guid From(string text)
    {
        if (Guid.TryParse(text, out var guid))
        {
            return new Guid(text);
        }
        using (var md5 = MD5.Create())
        {
            return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }
}
