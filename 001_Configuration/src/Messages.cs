/*
 * Returns the text StringDecoder.dna gives for one fixed number, on every read.
 */
using System.ComponentModel.Design;

namespace Configuration
{
    static class Messages
    {
        public static string Text
        {
            get
            {
                return StringDecoder.dna(13143);
            }
        }
    }
}
