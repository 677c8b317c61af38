/*
 * Watches mail-server log events and turns them into per-session user names and reported replies.
 * Run polls a HMailRecipientSource once a second and hands its output to kk.a with OnEntry as the
 * callback. Received lines are parsed by service type to pull out a user name, which is stored by
 * session id in af. Sent lines are then tested against reply patterns, and each match goes to c
 * with a ParsedReference that carries that session's stored name. A sent line carries a name only
 * if a received line of the same session set one first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using rdpguard_lib;

class HMailEventHandler : HMailWatcherBase
{
    protected override string Title => mc.a(2664);

    protected override string Description => string.Concat(this.Title, mc.a(2710), cgd.f, mc.a(2699));

    internal HMailEventHandler(ParserContext context) : base(context)
    {
        this.ae = new string[] { mc.a(2697), mc.a(2738) };
        // Maps session id to user name, and every access is under a lock on the dictionary itself.
        // An empty string marks a session flagged by MarkSession whose name is not known yet.
        this.af = new Dictionary<int, string>();
        cgd = new HMailRecipientSource(context.ba) { cgt = mc.a(2764) };
    }

    protected override void Run()
    {
        try
        {
            // The loop has no normal exit, so an exception reaching this try ends Run after being
            // passed to gs.bg_.a.
            for (; ; )
            {
                Thread.Sleep(1000);
                kk.a<HMailEvent>(this.cgd.a(), this.OnEntry);
            }
        }
        catch (Exception ex)
        {
            gs.bg_.a(ex);
        }
    }

    private void HandleEntry(HMailEvent entry)
    {
        try
        {
            // Entry types other than RECEIVED and SENT are ignored. Exceptions thrown from
            // HandleSent are logged here through ko.j.
            switch (entry.g)
            {
                case hMailServerEntryType.RECEIVED:
                    this.HandleReceived(entry);
                    break;
                case hMailServerEntryType.SENT:
                    this.HandleSent(entry);
                    break;
            }
        }
        catch
        {
            ko.j(string.Format(mc.a(2758), this.Title, entry));
        }
    }

    private void HandleReceived(HMailEvent entry)
    {
        hMailServerServiceType serviceType = default(hMailServerServiceType);

        try
        {
            string userName = null;
            serviceType = entry.cgh;
            switch (serviceType)
            {
                case hMailServerServiceType.SMTPD:
                    this.ParseSmtp(entry, out userName);
                    break;
                case hMailServerServiceType.POP3D:
                    this.ParsePop3(entry.f, out userName);
                    break;
                case hMailServerServiceType.IMAPD:
                    this.ParseImap(entry.f, out userName);
                    break;
            }
            // A null or empty result leaves the stored value as it was, including an empty pending
            // marker.
            if ((!String.IsNullOrEmpty(userName)))
            {
                this.SetSessionUser(entry.c, userName);
            }

        }
        catch (Exception ex)
        {
            ko.j(string.Format(mc.a(2795), this.Title, entry, ex));
        }
    }

    private void HandleSent(HMailEvent entry)
    {
        // One reference is shared by all five checks, and the checks do not exclude each other, so
        // a single line can reach c more than once. An unknown session gets ParsedReference.ccc as
        // its name.
        var reference = new ParsedReference { ccd = entry.e, h = GetSessionUser(entry.c) };
        if ((this.MatchesSmtpReply(entry)))
        {
            c(this.cga, reference);
        }

        if ((this.MatchesSmtpPrefixes(entry)))
        {
            c(this.ac, reference);
        }

        if ((this.MatchesSmtpOtherReply(entry)))
        {
            c(this.ad, reference);
        }

        if ((this.MatchesPop3Reply(entry)))
        {
            c(this.cgb, reference);
        }

        if ((this.MatchesImapReply(entry)))
        {
            c(this.cgc, reference);
        }
    }

    private void ParseSmtp(HMailEvent entry, out string userName)
    {
        userName = null;
        // Removing empty entries keeps token positions stable when the text has runs of spaces.
        string[] parts = entry.f.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        // The fourth token is base64-decoded as UTF-8 and split on NUL, and the first non-empty
        // piece is the name, so "\0alice\0pw" gives "alice". Bad base64 throws a FormatException,
        // which HandleReceived catches and logs. The branch returns even when nothing decodes, so
        // the later branches are skipped.
        if ((parts.Length > 3) && (mc.a(2876) == parts[1].ToUpper()))
        {
            if ((mc.a(2871) == parts[2].ToUpper()))
            {
                var decoded = Encoding.UTF8.GetString(System.Convert.FromBase64String(parts[3])).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                if ((decoded.Length != 0))
                {
                    userName = decoded[0];
                }

                return;
            }
        }

        if ((parts.Length > 2))
        {
            // The session is marked before its name is set. If the fourth token is missing, the
            // name is the rest of the third token after the prefix, so "<bob>" becomes "bob" once
            // the angle brackets are trimmed.
            if ((mc.a(2865) == parts[1].ToUpper()) && parts[2].ToUpper().StartsWith(mc.a(2860)))
            {
                this.MarkSession(entry.c);
                userName = parts.Length > 3 ? parts[3] : parts[2].Substring(mc.a(2860).Length);
                userName = userName.Trim(new char[] { '<', '>' });
                return;
            }
        }

        if ((parts.Length > 1))
        {
            // Only marks the session, so the session's next line is read as the name by the branch
            // below.
            if ((mc.a(2876) == parts[1].ToUpper()))
            {
                this.MarkSession(entry.c);
                return;
            }

            if ((this.IsSessionPending(entry.c)))
            {
                try
                {
                    // Three or more tokens use the second token as it is, while exactly two mean
                    // the second token is base64. The session stays pending until a non-empty name
                    // is stored.
                    userName = parts.Length > 2 ? parts[1] : Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]));
                }
                catch (FormatException)
                {
                    userName = ParsedReference.ccc;
                }
            }
        }
    }

    private void ParsePop3(string text, out string userName)
    {
        userName = null;
        string[] parts = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if ((parts.Length > 2) && (mc.a(2856) == parts[1].ToUpper()))
        {
            // Surrounding double quotes are trimmed, so "\"carol\"" yields "carol".
            userName = parts[2].Trim(new char[] { '"' });
        }
    }

    private void ParseImap(string text, out string userName)
    {
        userName = null;
        string[] parts = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // At least five tokens are required, the keyword is the third token and the name is the
        // fourth.
        if ((parts.Length > 4) && (mc.a(2851) == parts[2].ToUpper()))
        {
            userName = parts[3].Trim(new char[] { '"' });
        }
    }

    private void MarkSession(int sessionId)
    {
        lock (af)
        {
            // An existing entry is left alone, so marking never erases a name that is already
            // known.
            if ((!af.ContainsKey(sessionId)))
            {
                this.af.Add(sessionId, string.Empty);
            }

        }
    }

    private bool IsSessionPending(int sessionId)
    {
        lock (af)
        {
            // A session that has a stored name is no longer pending.
            return (af.ContainsKey(sessionId)) && (string.Empty == this.af[sessionId]);
        }

    }

    private void SetSessionUser(int sessionId, string userName)
    {
        lock (af)
        {
            if ((af.ContainsKey(sessionId)))
            {
                this.af[sessionId] = userName;
            }
            else
            {
                this.af.Add(sessionId, userName);
            }

        }
    }

    private string GetSessionUser(int sessionId)
    {
        // Unknown sessions get ParsedReference.ccc, while marked but unnamed sessions return an
        // empty string.
        var userName = ParsedReference.ccc;
        lock (af)
        {
            if ((af.ContainsKey(sessionId)))
            {
                userName = this.af[sessionId];
            }

        }

        return userName;
    }

    /// <summary>
    /// Every matcher upper-cases the sent text first. All of them test the start of the line except
    /// the IMAP one, which looks for its text anywhere.
    /// </summary>
    private bool MatchesSmtpReply(HMailEvent entry) => hMailServerServiceType.SMTPD == entry.cgh && entry.f.ToUpper().StartsWith(mc.a(2909));

    private bool MatchesSmtpPrefixes(HMailEvent entry)
    {
        if ((hMailServerServiceType.SMTPD != entry.cgh))
        {
            return false;
        }

        return System.Linq.Enumerable.Any<string>(this.ae, r => entry.f.ToUpper().StartsWith(r));
    }

    private bool MatchesSmtpOtherReply(HMailEvent entry) => hMailServerServiceType.SMTPD == entry.cgh && entry.f.ToUpper().StartsWith(mc.a(2941));

    private bool MatchesPop3Reply(HMailEvent entry) => hMailServerServiceType.POP3D == entry.cgh && entry.f.ToUpper().StartsWith(mc.a(2963));

    private bool MatchesImapReply(HMailEvent entry) => hMailServerServiceType.IMAPD == entry.cgh && entry.f.ToUpper().Contains(mc.a(2986));

    private void OnEntry(HMailEvent entry)
    {
        this.HandleEntry(entry);
    }
}
