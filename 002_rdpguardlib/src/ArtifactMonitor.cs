/*
 * Polls an artifact reader once a second and sorts each new record into one of five counters by
 * testing its lowercased title against fixed string tables. The static constructor fills those
 * tables once, the constructor binds the reader to the first configured path, and Run loops
 * forever, reporting each record to the first rule that matches. Rule order matters: a title that
 * fits several rules is counted only by the earliest one. Only the token-pair rule reports a value
 * looked up from the record's fields or message instead of the record's own detail.
 */
using System;
using System.Linq;

internal sealed partial class ArtifactMonitor : PollerBase
{
    protected override string DisplayName
    {
        get
        {
            return ResourceStrings.Get(14530);
        }
    }

    protected override string Summary
    {
        get
        {
            return DisplayName +ResourceStrings.Get(14637) + reader.Location + ResourceStrings.Get(14615);
        }
    }


    /// <summary>
    /// Only the first entry of options.Paths is read; the reader gets a single pattern taken from
    /// the resource table.
    /// </summary>
    internal ArtifactMonitor(HostOptions options) : base(options)
    {
        ArtifactReader artifactReader = new ArtifactReader(options.Paths[0]);
        artifactReader.Patterns = new string[]
        {
        ResourceStrings.Get(13036)
        };
        reader = artifactReader;
    }

    protected override void Run()
    {
        try
        {
            while (true)
            {
                System.Threading.Thread.Sleep(1000);
                // An exception from ReadRecords is outside the per-record try, so it reaches the
                // outer catch, is passed to ErrorReporter and ends Run.
                ArtifactRecord[] records = reader.ReadRecords();
                for (int i = 0; i < records.Length; i++)
                {
                    ArtifactRecord record;

                    try
                    {
                        record = records[i];
                        // Built before classification so every rule except the token-pair one
                        // reports the record's own key and detail; TryGetPrefixedDetail may
                        // replace the detail before it is reported.
                        ConfigEntry entry = new ConfigEntry()
                        {
                            Key = record.Key,
                            Detail = record.Detail
                        };
                        if (this.MatchesPrefix(record))
                        {
                            Report(prefixCounter, entry);
                        }
                        else if (this.MatchesKeyword(record))
                        {
                            Report(keywordCounter, entry);
                        }
                        else
                        {
                            string str;
                            if (this.TryMatchTokenPair(record, out str))
                            {
                                // The token-pair case reports the key with the looked-up source
                                // rather than the prepared entry.
                                Report(tokenPairCounter, record.Key, str, "", null);
                            }
                            else if (this.StartsWithStartPrefix(record))
                            {
                                Report(startPrefixCounter, entry);
                            }
                            else if (this.TryGetPrefixedDetail(record, ref entry))
                            {
                                Report(detailPrefixCounter, entry);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A bad record is logged with the monitor name, the exception and the
                        // record, and the loop moves on to the next record.
                        Log.Error(string.Format(ResourceStrings.Get(13014), DisplayName, e, records[i]));
                    }
                }
            }
        }
        catch (Exception e)
        {
            ErrorReporter.Instance.Report(e, null);
        }
    }

    /// <summary>
    /// The title is lowercased before the comparison, so a table entry that holds uppercase letters
    /// can never match.
    /// </summary>
    private bool MatchesPrefix(ArtifactRecord record)
    {
        return Prefixes.Where(record.Title.ToLowerInvariant().StartsWith).Any();
    }

    private bool MatchesKeyword(ArtifactRecord record)
    {
        // Matches only when some keyword appears anywhere in the title and no excluded keyword
        // does.
        return Keywords.Where(record.Title.ToLowerInvariant().Contains).Any() && !ExcludedKeywords.Where(record.Title.ToLowerInvariant().Contains).Any();
    }

    /// <summary>
    /// The same pair test is run before and after the source lookup, so a missing source does not
    /// reject the record; source then stays ConfigEntry.EmptyDetail.
    /// </summary>
    private bool TryMatchTokenPair(ArtifactRecord record, out string source)
    {
        source = ConfigEntry.EmptyDetail;
        if (!TokenPairs.Any(pair => record.Title.ToLowerInvariant().Contains(pair.Item1) && record.Title.ToLowerInvariant().Contains(pair.Item2)))
        {
            return false;
        }
        string text;
        if (this.TryGetSource(record, out text))
        {
            source = text;
        }
        return TokenPairs.Any(pair => record.Title.ToLowerInvariant().Contains(pair.Item1) && record.Title.ToLowerInvariant().Contains(pair.Item2));
    }

    /// <summary>
    /// Tries the Source field first; otherwise it splits the message, after one resource substring
    /// is replaced with another, and takes the second element. When neither step yields a new
    /// value, whatever the field lookup left in source is what gets tested.
    /// </summary>
    private bool TryGetSource(ArtifactRecord record, out string source)
    {

        if (record.TryGetField(ArtifactField.Source, out source) && this.IsUsableValue(source))
        {
            return true;
        }
        string text = record.Message;
        string[] array = (text == null) ? null : ListParser.Split(text.Replace(ResourceStrings.Get(13136), ResourceStrings.Get(13207)));
        string[] array2 = array;
        if (!ArrayHelper.IsNullOrEmpty(array2) && array2.Length > 1)
        {
            source = array2[1];
        }
        return this.IsUsableValue(source);
    }

    /// <summary>
    /// Rejects null, empty and one fixed sentinel value from the resource table.
    /// </summary>
    private bool IsUsableValue(string value)
    {
        return !string.IsNullOrEmpty(value) && ResourceStrings.Get(12423) != value;
    }

    private bool StartsWithStartPrefix(ArtifactRecord record)
    {
        return record.Title.ToLowerInvariant().StartsWith(StartPrefix);
    }

    /// <summary>
    /// Needs both a title prefix and a case-insensitive message prefix. The detail keeps the
    /// message's original case: with a 4-character prefix, a 10-character message leaves its last 6
    /// characters. The entry is left unchanged when either test fails.
    /// </summary>
    private bool TryGetPrefixedDetail(ArtifactRecord record, ref ConfigEntry entry)
    {
        bool result;
        if (!record.Title.ToLowerInvariant().StartsWith(DetailPrefix))
        {
            result = false;
        }
        else if (!record.Message.ToUpperInvariant().StartsWith(ResourceStrings.Get(12417)))
        {
            result = false;
        }
        else
        {
            entry.Detail = record.Message.Substring(ResourceStrings.Get(12417).Length);
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Runs once before first use; the tables are shared by every instance.
    /// </summary>
    static ArtifactMonitor()
    {
        Prefixes = new string[]
        {
            ResourceStrings.Get(12513),
            ResourceStrings.Get(12480)
        };
        Keywords = new string[]
        {
            ResourceStrings.Get(13841),
            ResourceStrings.Get(52906),
            ResourceStrings.Get(52884)
        };
        TokenPairs = new Tuple<string, string>[]
        {
            new Tuple<string, string>(ResourceStrings.Get(52985), ResourceStrings.Get(52976)),
            new Tuple<string, string>(ResourceStrings.Get(52969), ResourceStrings.Get(52976))
        };
        ExcludedKeywords = new string[]
        {
            ResourceStrings.Get(52953)
        };
        StartPrefix = ResourceStrings.Get(12664);
        DetailPrefix = ResourceStrings.Get(53033);
    }
}
