internal sealed partial class CommandWatcher : WorkerBase
{
    protected override string Name
    {
        get
        {
            return StringTable.Get(7245);
        }
    }

    protected override string Description
    {
        get
        {
            // Reads recordFile, so it depends on the constructor having assigned it; the root path
            // sits between two string-table entries after the display name.
            return string.Concat(base.DisplayName, StringTable.Get(7323), recordFile.RootPath, StringTable.Get(7310));
        }
    }

    internal CommandWatcher(SettingsBase settings) : base(settings)
    {
        // IsSmtpPrefixMatch compares these against an upper-cased description, so an entry
        // containing lower-case letters can never match.
        this.Prefixes = new string[]
        {
            StringTable.Get(7337),
            StringTable.Get(1068),
            StringTable.Get(1128),
            StringTable.Get(1163)
        };
        // Only the first configured host is watched, so Hosts must hold at least one entry or the
        // constructor throws.
        RecordFile file = new RecordFile(settings.Hosts[0]);
        file.IncludePatterns = new string[]
        {
            StringTable.Get(1195)
        };
        recordFile = file;
    }

    protected override void Run()
    {
        try
        {
            // Polls once a second with no exit condition. HandleRecord catches everything, so only
            // a failure in LoadRecords or the iteration itself reaches the catch, which reports it
            // and ends the polling for good.
            for (;;)
            {
                EnumerableExtensions.ForEach<RecordLine>(recordFile.LoadRecords(), new System.Action<RecordLine>(this.OnRecord));
                System.Threading.Thread.Sleep(1000);
            }
        }
        catch (System.Exception ex)
        {
            Diagnostics2.Instance.Report(ex, null);
        }
    }

    private void HandleRecord(RecordLine record)
    {
        try
        {
            // Received records only update the per-session user, while Sent records only raise
            // alerts, and any other state is ignored. A response's alert carries a user name only
            // if the command for the same Title was handled first.
            ItemState state = record.Tag;
            if (!state.Equals(ItemState.Sent))
            {
                if (state.Equals(ItemState.Received))
                {
                    this.HandleCommand(record);
                }
            }
            else
            {
                this.HandleResponse(record);
            }
        }
        catch
        {
            // The bare catch logs the display name and the record but not the exception.
            Logger.Error(string.Format(StringTable.Get(1233), base.DisplayName, record));
        }
    }

    private void HandleCommand(RecordLine record)
    {
        try
        {
            string user = null;
            // SmtpClient and any unlisted category leave user null, so nothing is stored for the
            // session.
            switch (record.Category)
            {
            case ItemCategory.Smtp:
                this.ParseSmtpUser(record, out user);
                break;
            case ItemCategory.SmtpClient:
                break;
            case ItemCategory.Pop3:
                this.ParsePop3User(record.Description, out user);
                break;
            case ItemCategory.Imap:
                this.ParseImapUser(record.Description, out user);
                break;
            }
            // A null or empty result leaves whatever user was stored earlier for this Title in
            // place.
            if (!string.IsNullOrEmpty(user))
            {
                this.SetSessionUser(record.Title, user);
            }
        }
        catch (System.Exception ex)
        {
            Logger.Error(string.Format(StringTable.Get(1311), base.DisplayName, record, ex));
        }
    }

    private void HandleResponse(RecordLine record)
    {
        // The user name is whatever the latest command on the same Title stored, and may be null.
        Alert alert = new Alert
        {
            Address = record.Level,
            UserName = this.GetSessionUser(record.Title)
        };
        // The checks are separate ifs rather than else-ifs, so one SMTP response matching several
        // patterns raises one alert per matching rule.
        if (this.IsSmtpAuthFailure(record))
        {
            this.RaiseAlert(this.smtpAuthRule, alert);
        }
        if (this.IsSmtpPrefixMatch(record))
        {
            this.RaiseAlert(this.smtpCommandRule, alert);
        }
        if (this.IsSmtpLoginFailure(record))
        {
            this.RaiseAlert(this.smtpLoginRule, alert);
        }
        if (this.IsPop3Failure(record))
        {
            this.RaiseAlert(this.pop3Rule, alert);
        }
        if (this.IsImapFailure(record))
        {
            this.RaiseAlert(this.imapRule, alert);
        }
    }

    /// <summary>
    /// Tokens are split on spaces with empty entries dropped, and three forms are tried in order.
    /// In the first, token 3 is Base64 text decoded as UTF-8 and split on NUL; for example
    /// "\0alice\0secret" gives ["alice","secret"], so the user is alice. A malformed token throws
    /// here and is logged by HandleCommand.
    /// </summary>
    private void ParseSmtpUser(RecordLine record, out string user)
    {
        string[] parts = null;
        user = null;
        parts = record.Description.Split(new char[]
        {
            ' '
        }, System.StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 3)
        {
            if (StringTable.Get(1371) == parts[1].ToUpperInvariant())
            {
                if (StringTable.Get(1394) == parts[2].ToUpperInvariant())
                {
                    string[] decoded = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(parts[3])).Split(new char[1], System.StringSplitOptions.RemoveEmptyEntries);
                    if (decoded.Length != 0)
                    {
                        user = decoded[0];
                    }
                    return;
                }
            }
        }
        // The user comes from token 3 when present, otherwise from the rest of token 2 after the
        // prefix; angle brackets are then trimmed, so "<bob>" gives bob.
        if (parts.Length > 2)
        {
            if (StringTable.Get(1400) == parts[1].ToUpperInvariant())
            {
                if (parts[2].ToUpperInvariant().StartsWith(StringTable.Get(1434)))
                {
                    this.MarkSession(record.Title);
                    user = ((parts.Length > 3) ? parts[3] : parts[2].Substring(StringTable.Get(1434).Length));
                    user = user.Trim(new char[]
                    {
                        '<',
                        '>'
                    });
                    return;
                }
            }
        }
        // A bare command matching entry 1371 only marks the session. The next record on that Title
        // with two or more tokens becomes the user: token 1 raw if more tokens follow, otherwise
        // Base64-decoded.
        if (parts.Length > 1)
        {
            if (StringTable.Get(1371) == parts[1].ToUpperInvariant())
            {
                this.MarkSession(record.Title);
                return;
            }
            if (this.IsSessionMarked(record.Title))
            {
                try
                {
                    user = ((parts.Length > 2) ? parts[1] : System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(parts[1])));
                    return;
                }
                catch (System.FormatException)
                {
                    // Undecodable input still yields a non-empty user, so the session gets
                    // Alert.UnknownUser.
                    user = Alert.UnknownUser;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Needs at least three tokens; token 2, with double quotes trimmed, is taken as the user.
    /// </summary>
    private void ParsePop3User(string description, out string user)
    {
        string[] parts = null;
        user = null;
        parts = description.Split(new char[]
        {
            ' '
        }, System.StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 2)
        {
            if (StringTable.Get(1516) == parts[1].ToUpperInvariant())
            {
                user = parts[2].Trim(new char[]
                {
                    '"'
                });
            }
        }
    }

    /// <summary>
    /// Needs at least five tokens; the keyword is token 2 and the user is token 3, with quotes
    /// trimmed.
    /// </summary>
    private void ParseImapUser(string description, out string user)
    {
        string[] parts = null;
        user = null;
        parts = description.Split(new char[]
        {
            ' '
        }, System.StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 4)
        {
            if (StringTable.Get(530) == parts[2].ToUpperInvariant())
            {
                user = parts[3].Trim(new char[]
                {
                    '"'
                });
            }
        }
    }

    private bool IsSmtpAuthFailure(RecordLine record)
    {
        // Each failure check upper-cases the description first, so case in the record does not
        // matter.
        return ItemCategory.Smtp == record.Category && record.Description.ToUpperInvariant().StartsWith(StringTable.Get(538));
    }

    private bool IsSmtpPrefixMatch(RecordLine record)
    {
        return ItemCategory.Smtp == record.Category && System.Linq.Enumerable.Any<string>(this.Prefixes, prefix => record.Description.ToUpperInvariant().StartsWith(prefix));
    }

    private bool IsSmtpLoginFailure(RecordLine record)
    {
        return ItemCategory.Smtp == record.Category && record.Description.ToUpperInvariant().StartsWith(StringTable.Get(554));
    }

    private bool IsPop3Failure(RecordLine record)
    {
        return ItemCategory.Pop3 == record.Category && record.Description.ToUpperInvariant().StartsWith(StringTable.Get(615));
    }

    private bool IsImapFailure(RecordLine record)
    {
        // Contains rather than StartsWith, so the marker may appear anywhere in the response.
        return ItemCategory.Imap == record.Category && record.Description.ToUpperInvariant().Contains(StringTable.Get(695));
    }

    private void OnRecord(RecordLine record)
    {
        this.HandleRecord(record);
    }
}
