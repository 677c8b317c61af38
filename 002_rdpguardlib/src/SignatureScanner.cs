internal sealed partial class SignatureScanner : WorkerBase
{
    protected override string Name
    {
        get
        {
            return StringTable.Get(7304);
        }
    }

    protected override string Description
    {
        get
        {
            // Uses the tail reader's file path, so tailReader must be set before this is read.
            return string.Concat(base.DisplayName, StringTable.Get(7068), tailReader.FilePath, StringTable.Get(7098));
        }
    }

    internal SignatureScanner(SettingsBase settings) : base(settings)
    {
        // TryParseHeader requires both primary markers together, and the first one also delimits
        // the user name.
        this.PrimaryMarkers = new string[]
        {
            StringTable.Get(7076),
            StringTable.Get(7075)
        };
        // TryParseMarked requires both secondary markers, and only the first one locates the
        // address.
        this.SecondaryMarkers = new string[]
        {
            StringTable.Get(7121),
            StringTable.Get(6160)
        };
        // Like other workers, only the first configured host is read.
        this.tailReader = new TailReader(settings.Hosts[0], -1L);
    }

    /// <summary>
    /// Each line goes through the parsers in a fixed priority order and only the first match raises
    /// an alert. Several rules are reachable from two different checks, so reordering them changes
    /// which rule a line that matches more than one check ends up in.
    /// </summary>
    protected override void ReadLoop()
    {
        string[] lines = null;
        int index = default(int);
        for (;;)
        {
            // The sleep comes before the read, so the first batch arrives about one second after
            // start.
            System.Threading.Thread.Sleep(1000);
            lines = this.tailReader.ReadNewLines();
            index = 0;
            while (index < lines.Length)
            {
                string line = lines[index];
                try
                {
                    Alert alert;
                    if (this.TryParseAfter(line, StringTable.Get(6273), out alert))
                    {
                        this.RaiseAlert(this.ruleC, alert);
                    }
                    else
                    {
                        if (this.TryParseAfter(line, StringTable.Get(6313), out alert))
                        {
                            this.RaiseAlert(this.ruleA, alert);
                        }
                        else
                        {
                            if (this.TryParseAfter(line, StringTable.Get(6575), out alert))
                            {
                                this.RaiseAlert(this.ExtraRule1, alert);
                            }
                            else
                            {
                                if (this.TryParseAfter(line, StringTable.Get(6651), out alert))
                                {
                                    this.RaiseAlert(this.ruleB, alert);
                                }
                                else
                                {
                                    if (this.MatchesSignatureA(line, out alert))
                                    {
                                        this.RaiseAlert(this.BaseRule, alert);
                                    }
                                    else
                                    {
                                        if (this.MatchesSignatureB(line, out alert))
                                        {
                                            this.RaiseAlert(this.ruleD, alert);
                                        }
                                        else
                                        {
                                            if (this.MatchesSignatureC(line, out alert))
                                            {
                                                this.RaiseAlert(this.ruleB, alert);
                                            }
                                            else
                                            {
                                                if (this.MatchesSignatureE(line, out alert))
                                                {
                                                    this.RaiseAlert(this.ruleC, alert);
                                                }
                                                else
                                                {
                                                    if (this.MatchesSignatureD(line, out alert))
                                                    {
                                                        this.RaiseAlert(this.ruleA, alert);
                                                    }
                                                    else
                                                    {
                                                        if (this.TryParseMarked(line, out alert))
                                                        {
                                                            this.RaiseAlert(this.ruleE, alert);
                                                        }
                                                        else
                                                        {
                                                            if (this.TryParseAddressUser(line, out alert))
                                                            {
                                                                this.RaiseAlert(this.ExtraRule2, alert);
                                                            }
                                                            else
                                                            {
                                                                if (this.TryParseAddressOnly(line, out alert))
                                                                {
                                                                    this.RaiseAlert(this.ExtraRule3, alert);
                                                                }
                                                                else
                                                                {
                                                                    if (this.TryParseUserAddress(line, out alert))
                                                                    {
                                                                        this.RaiseAlert(this.ruleF, alert);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // A failing line is logged with the exception, and the loop carries on with
                    // the next line; a failure in ReadNewLines is not caught here.
                    Logger.Error(string.Format(StringTable.Get(1554), base.DisplayName, ex, line));
                }
                index++;
            }
        }
    }

    private bool TryParseAfter(string line, string marker, out Alert alert)
    {
        int end = default(int);
        alert = new Alert();
        if (!line.Contains(marker))
        {
            return false;
        }
        int start = line.IndexOf(marker) + marker.Length;
        end = line.IndexOf(' ', start + 1);
        if (-1 == end)
        {
            end = line.Length;
        }
        alert.Address = IpAddressRange.Parse(line.Substring(start, end - start).Trim(new char[]
        {
            '.'
        }).Trim(new char[]
        {
            ','
        }).Trim());
        // If entry 1753 appears, everything after it to the end of the line, trimmed of dots and
        // spaces, becomes the user name.
        if (line.Contains(StringTable.Get(1753)))
        {
            int userStart = line.IndexOf(StringTable.Get(1753)) + StringTable.Get(1753).Length;
            alert.UserName = line.Substring(userStart).Trim(new char[]
            {
                '.'
            }).Trim();
        }
        // Returns true whenever the marker is present, whatever IpAddressRange.Parse produced.
        return true;
    }

    /// <summary>
    /// Signatures A through E all reuse TryParseHeader and differ only in the extra string they
    /// require. Because of the &amp;&amp;, a line with a matching header but none of these strings
    /// falls through to TryParseMarked.
    /// </summary>
    private bool MatchesSignatureA(string line, out Alert alert)
    {
        return this.TryParseHeader(line, out alert) && line.Contains(StringTable.Get(1772));
    }

    private bool MatchesSignatureB(string line, out Alert alert)
    {
        return this.TryParseHeader(line, out alert) && line.Contains(StringTable.Get(1802));
    }

    private bool MatchesSignatureC(string line, out Alert alert)
    {
        return this.TryParseHeader(line, out alert) && line.Contains(StringTable.Get(61442));
    }

    private bool MatchesSignatureD(string line, out Alert alert)
    {
        return this.TryParseHeader(line, out alert) && line.Contains(StringTable.Get(61454));
    }

    private bool MatchesSignatureE(string line, out Alert alert)
    {
        return this.TryParseHeader(line, out alert) && line.Contains(StringTable.Get(61516));
    }

    /// <summary>
    /// A line qualifies if it holds the tag entry or both primary markers. The address is
    /// everything after entry 57792 up to the end of the line, with dots trimmed.
    /// </summary>
    private bool TryParseHeader(string line, out Alert alert)
    {
        alert = new Alert();
        bool hasTag = line.Contains(StringTable.Get(61596));
        bool hasMarkers = line.Contains(this.PrimaryMarkers[0]) && line.Contains(this.PrimaryMarkers[1]);
        if (hasMarkers | hasTag)
        {
            int start = line.IndexOf(StringTable.Get(57792)) + StringTable.Get(57792).Length;
            alert.Address = IpAddressRange.Parse(line.Substring(start).Trim(new char[]
            {
                '.'
            }).Trim());
            // When both markers and the tag are present, the markers take precedence. The user is
            // the text after the chosen marker up to the next space, so "U alice more" with marker
            // U gives alice.
            string marker = hasMarkers ? this.PrimaryMarkers[0] : StringTable.Get(61596);
            if (line.Contains(marker))
            {
                int userStart = line.IndexOf(marker) + marker.Length;
                int userEnd = line.IndexOf(' ', userStart + 1);
                alert.UserName = line.Substring(userStart, userEnd - userStart).Trim(new char[]
                {
                    '.'
                }).Trim();
            }
            return true;
        }
        return false;
    }

    private bool TryParseMarked(string line, out Alert alert)
    {
        int start = default(int);
        int end = default(int);
        alert = new Alert();
        if (line.Contains(this.SecondaryMarkers[0]))
        {
            if (line.Contains(this.SecondaryMarkers[1]))
            {
                start = line.IndexOf(this.SecondaryMarkers[0]) + this.SecondaryMarkers[0].Length;
                end = line.IndexOf(' ', start + 1);
                // Only commas are trimmed here, unlike the other parsers, which also strip dots.
                alert.Address = IpAddressRange.Parse(line.Substring(start, end - start).Trim(new char[]
                {
                    ','
                }).Trim());
            }
        }
        // Success is decided by IsValid on the parsed address, not by whether both markers were
        // found. When they are absent, the address stays at its default from new Alert().
        return alert.Address.IsValid;
    }

    /// <summary>
    /// Whether the line matches is decided by entry 57835, but the address is located by a
    /// different entry, 61013. The user is the text after 57835 up to the next comma, so " carol,
    /// x" gives carol.
    /// </summary>
    private bool TryParseAddressUser(string line, out Alert alert)
    {
        alert = new Alert();
        if (!line.Contains(StringTable.Get(57835)))
        {
            return false;
        }
        int start = line.IndexOf(StringTable.Get(61013)) + StringTable.Get(61013).Length;
        int end = line.IndexOf(' ', start + 1);
        alert.Address = IpAddressRange.Parse(line.Substring(start, end - start).Trim(new char[]
        {
            '.'
        }).Trim(new char[]
        {
            ','
        }).Trim());
        int userStart = line.IndexOf(StringTable.Get(57835)) + StringTable.Get(57835).Length;
        int userEnd = line.IndexOf(',', userStart + 1);
        alert.UserName = line.Substring(userStart, userEnd - userStart).Trim(new char[]
        {
            ','
        }).Trim();
        return true;
    }

    /// <summary>
    /// The presence test and the address position use two different entries, 61025 and 61142. No
    /// user name is set.
    /// </summary>
    private bool TryParseAddressOnly(string line, out Alert alert)
    {
        alert = new Alert();
        if (!line.Contains(StringTable.Get(61025)))
        {
            return false;
        }
        int start = line.IndexOf(StringTable.Get(61142)) + StringTable.Get(61142).Length;
        int end = line.IndexOf(' ', start + 1);
        alert.Address = IpAddressRange.Parse(line.Substring(start, end - start).Trim(new char[]
        {
            '.'
        }).Trim(new char[]
        {
            ','
        }).Trim());
        return true;
    }

    /// <summary>
    /// The user runs from entry 60564 to the next space and has angle brackets, dots and commas
    /// stripped, so "&lt;dave&gt;," gives dave. The address is the remainder of the line after
    /// entry 60602.
    /// </summary>
    private bool TryParseUserAddress(string line, out Alert alert)
    {
        alert = new Alert();
        if (!line.Contains(StringTable.Get(60564)))
        {
            return false;
        }
        int start = line.IndexOf(StringTable.Get(60564)) + StringTable.Get(60564).Length;
        int end = line.IndexOf(' ', start + 1);
        alert.UserName = line.Substring(start, end - start).Trim(new char[]
        {
            '<',
            '>',
            '.',
            ','
        }).Trim();
        int addressStart = line.IndexOf(StringTable.Get(60602)) + StringTable.Get(60602).Length;
        alert.Address = IpAddressRange.Parse(line.Substring(addressStart).Trim(new char[]
        {
            '.'
        }).Trim(new char[]
        {
            ','
        }).Trim());
        return true;
    }
}
