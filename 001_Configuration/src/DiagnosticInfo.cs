/*
 * Wraps a NoticeDetail, keeping its string form, its Type and a one-line message text derived from
 * that string.
 */
using System;

namespace Configuration
{
    sealed class DiagnosticInfo
    {
        public DiagnosticInfo(NoticeDetail detail)
        {
            text = detail.ToString();
            // Skips the first four characters, swaps one decoded string for another, and turns CR
            // and LF into spaces; a text shorter than four characters makes Substring throw.
            this.messageText = this.Text.Substring(4).Replace(StringDecoder.dna(9714), StringDecoder.dna(9621)).Replace('\r', ' ').Replace('\n', ' ');
            this.type = detail.Type;
        }
        public string Text { get { return this.text; } }
        public string MessageText { get { return this.messageText; } }
        public SortOrder Type { get { return this.type; } }
        readonly string text;
        readonly string messageText;
        readonly SortOrder type;
    }
}
