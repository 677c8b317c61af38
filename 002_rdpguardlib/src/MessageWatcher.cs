/*
 * Reads entries from a log reader about once a second and sends each one to one of two paths,
 * chosen by the entry's g value. Entries with the default g are matched against several text
 * prefixes, and each match adds a BanRecord to the matching counter. Entries with g equal to fk.b
 * are parsed for a user name, which is then passed to e together with entry.c. The constructor
 * must set axl and listedPrefixes before Poll runs, because both are read for every entry. An
 * exception from a single entry is logged and skipped, while one that escapes the loop is reported
 * and ends polling.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

using rdpguard_plugin_api;

internal sealed class MessageWatcher : MonitorBase
{
    protected override string Name => StringResolver.bj(17628);
    protected override string Description => this.Name + StringResolver.bj(17450) + axl.k + StringResolver.bj(17457);

    internal MessageWatcher(EngineDescriptor descriptor) : base(descriptor)
    {
        // MatchesListedPrefix compares these against the upper-cased entry text, so a prefix that
        // contains lower-case letters cannot match.
        this.listedPrefixes = new[] { StringResolver.bj(17471), StringResolver.bj(17430), StringResolver.bj(17520), StringResolver.bj(17503) };
        // Indexing x[0] throws if the descriptor has no x elements.
        hr reader = new hr(descriptor.x[0])
        {
            aya = new[] { StringResolver.bj(17855) }
        };

        axl = reader;
    }

    protected override void Poll()
    {
        try
        {
            // The loop has no normal exit: only an exception leaves it, and that stops polling for
            // good.
            while (true)
            {
                ArrayUtil.a<hq>(axl.a(), this.OnEntry);

                Thread.Sleep(1000);
            }
        }
        catch (Exception ex)
        {
            ErrorReporter.bz_.a(ex, null);
        }
    }

    private void HandleEntry(hq entry)
    {
        try
        {
            // An entry whose g is neither value is ignored.
            if (entry.g == default(fk))
            {
                this.ClassifyEntry(entry);
            }
            else if (entry.g == fk.b)
            {
                this.HandleCredentials(entry);
            }
        }
        catch
        {
            // HandleCredentials catches its own errors, so this handler mainly catches failures in
            // ClassifyEntry. It keeps one bad entry from stopping the poll loop.
            Logger.j(string.Format(StringResolver.bj(17269), this.Name, entry));
        }
    }

    private void HandleCredentials(hq entry)
    {
        try
        {
            string user = null;

            // Any other axn leaves user null, so nothing is reported.
            switch (entry.axn)
            {
                case fm.b:
                    this.ParseCommand(entry, out user); break;
                case fm.d:
                    this.ParseReply(entry.f, out user); break;
                case fm.e:
                    this.ParseNotice(entry.f, out user); break;
            }

            if (string.IsNullOrEmpty(user))
            {
                return;
            }

            this.e(entry.c, user);
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringResolver.bj(16612), this.Name, entry, ex));
        }
    }

    private void ClassifyEntry(hq entry)
    {
        // The five checks are independent, so one entry can add this same record to several
        // counters.
        BanRecord record = new BanRecord
        {
            ajg = entry.e,
            j = this.f(entry.c)
        };

        if (MatchesPrimaryPrefix(entry))
        {
            this.b(axg, record);
        }

        if (MatchesListedPrefix(entry))
        {
            this.b(axh, record);
        }

        if (MatchesSecondaryPrefix(entry))
        {
            this.b(axi, record);
        }

        if (MatchesReplyPrefix(entry))
        {
            this.b(axj, record);
        }

        if (MatchesNoticeText(entry))
        {
            this.b(axk, record);
        }
    }

    private void ParseCommand(hq entry, out string user)
    {
        user = null;

        var parts = entry.f.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        // Needs at least four tokens, with the second and third matching keywords. The fourth
        // token is base64-decoded as UTF-8 and split on NUL characters, and the first non-empty
        // field becomes the user. Bad base64 throws here and HandleCredentials logs it.
        if (parts.Length > 3)
        {
            if (StringResolver.bj(16404) == parts[1].ToUpperInvariant())
            {
                if (StringResolver.bj(16401) == parts[2].ToUpperInvariant())
                {
                    var fields = Encoding.UTF8.GetString(Convert.FromBase64String(parts[3])).Split(new char[1], StringSplitOptions.RemoveEmptyEntries);

                    if (fields.Length != 0)
                    {
                        user = fields[0];
                    }

                    // Returns even when no fields remain, leaving user null.
                    return;
                }
            }
        }

        if (parts.Length > 2)
        {
            if (StringResolver.bj(16649) == parts[1].ToUpperInvariant())
            {
                if (parts[2].ToUpperInvariant().StartsWith(StringResolver.bj(16740)))
                {
                    this.c(entry.c);

                    // With four tokens the fourth is the user. With three, the user is the third
                    // token after the prefix: the prefix followed by "<bob>" gives "bob" once the
                    // angle brackets are trimmed.
                    user = parts.Length > 3 ? parts[3] : parts[2].Substring(StringResolver.bj(16740).Length);
                    user = user.Trim('<', '>');

                    return;
                }
            }
        }

        if (parts.Length > 1)
        {
            // Reached when the four-token form above did not apply. It calls c and yields no user.
            if (StringResolver.bj(16404) == parts[1].ToUpperInvariant())
            {
                this.c(entry.c);
                return;
            }

            if (this.d(entry.c))
            {
                try
                {
                    // With three or more tokens the second token is used as is. Otherwise it is
                    // base64-decoded, and if it is not valid base64 the user becomes
                    // BanRecord.ajf.
                    user = parts.Length > 2 ? parts[1] : Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]));
                }
                catch (FormatException)
                {
                    user = BanRecord.ajf;
                }
            }
        }
    }

    private void ParseReply(string line, out string user)
    {
        user = null;

        var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        // The second token selects the reply, and the third token, with its double quotes trimmed,
        // is the user.
        if (parts.Length > 2)
        {
            if (StringResolver.bj(32703) == parts[1].ToUpperInvariant())
            {
                user = parts[2].Trim('"');
            }
        }
    }

    private void ParseNotice(string line, out string user)
    {
        user = null;

        var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        // At least five tokens are required, although only the third and fourth are read.
        if (parts.Length > 4)
        {
            if (StringResolver.bj(32708) == parts[2].ToUpperInvariant())
            {
                user = parts[3].Trim('"');
            }
        }
    }

    private readonly string[] listedPrefixes;

    private bool MatchesPrimaryPrefix(hq entry)
    {
        return fm.b == entry.axn && entry.f.ToUpperInvariant().StartsWith(StringResolver.bj(32539));
    }

    private bool MatchesListedPrefix(hq entry)
    {
        return fm.b == entry.axn && listedPrefixes.Any(prefix => entry.f.ToUpperInvariant().StartsWith(prefix));
    }

    private bool MatchesSecondaryPrefix(hq entry)
    {
        return fm.b == entry.axn && entry.f.ToUpperInvariant().StartsWith(StringResolver.bj(28949));
    }

    private bool MatchesReplyPrefix(hq entry)
    {
        return fm.d == entry.axn && entry.f.ToUpperInvariant().StartsWith(StringResolver.bj(29008));
    }

    private bool MatchesNoticeText(hq entry)
    {
        // Unlike the other checks, this one searches anywhere in the text instead of only at the
        // start.
        return fm.e == entry.axn && entry.f.ToUpperInvariant().Contains(StringResolver.bj(28345));
    }

    private void OnEntry(hq entry)
    {
        this.HandleEntry(entry);
    }
}
