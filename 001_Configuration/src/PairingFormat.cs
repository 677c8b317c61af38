using System;

namespace Configuration
{
    /// <summary>
    /// Body of the linking request (18) and its answer (19): the request id, a colon, the text.
    /// </summary>
    internal static class PairingFormat
    {
        public static string Format(Guid id, string text) => id.ToString("D") + ":" + text;

        public static void Parse(string body, out Guid id, out string text)
        {
            int colon = body.IndexOf(':');
            id = Guid.Parse(colon < 0 ? body : body.Substring(0, colon));
            text = colon < 0 ? string.Empty : body.Substring(colon + 1);
        }
    }
}
