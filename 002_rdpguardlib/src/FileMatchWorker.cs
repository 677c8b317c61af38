/*
 * Polls for pending item requests about once a second and sorts each one into a single category by
 * testing its lowercased h text against fixed prefix and substring lists. The checks run in a
 * fixed order and the first match wins, so a request matching several rules is handled only by the
 * earliest one. Four categories queue a BlockEntry through b with their own target (apz, aqa, aqc,
 * aqd). The marker-pair category instead calls a with a value taken from the request's fields or
 * its command line.
 */
using System;
using System.Linq;
using System.ServiceProcess;

internal sealed class FileMatchWorker : WorkerBase
{
    #region protected properties

    protected override string DisplayName
    {
        get { return StringTable.bi(15437); }
    }

    protected override string FullDescription
    {
        // aqe.j is inserted between two table strings, so the description shows the configured
        // query options alongside the name.
        get { return $"{DisplayName}{StringTable.bi(13345)}{aqe.j}{StringTable.bi(13332)}"; }
    }

    #endregion

    #region object iniitalization

    internal FileMatchWorker(HostContext a)
        : base(a)
    {
        // Only the first entry of the context's x list is used, and apa holds exactly one table
        // string.
        aqe = new QueryOptions(a.x[0])
        {
            apa = new[] { StringTable.bi(13334) }
        };
    }

    #endregion

    #region service interval callback interface

    /// <summary>
    /// The outer try covers the whole loop, so an exception from aqe.a() ends polling for this
    /// worker, while failures inside one request are logged and skipped.
    /// </summary>
    protected override void Run()
    {
        try
        {
            while (true)
            {
                System.Threading.Thread.Sleep(1000);
                ItemRequest[] requests = aqe.a();
                for (int i = 0; i < requests.Length; i++)
                {
                    ItemRequest request = requests[i];
                    try
                    {
                        // The entry is built before classification so every b call below shares
                        // it; TryExtractValue may overwrite its j field.
                        BlockEntry entry = new BlockEntry
                        {
                            abp = request.j,
                            j = request.i
                        };
                        // Each continue stops the later checks, so category order matters: a
                        // request with a known prefix is never tested for markers.
                        if (HasKnownPrefix(request))
                        {
                            b(apz, entry);
                            continue;
                        }
                        if (ContainsMarker(request))
                        {
                            b(aqa, entry);
                            continue;
                        }
                        if (MatchesMarkerPair(request, out string value))
                        {
                            // request.j is passed on its own, and value is either the resolved
                            // string or the BlockEntry.abo default.
                            a(aqb, request.j, value, kk.ew, null);
                            continue;
                        }
                        if (HasSecondaryPrefix(request))
                        {
                            b(aqc, entry);
                            continue;
                        }
                        if (TryExtractValue(request, ref entry))
                        {
                            b(aqd, entry);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.j(string.Format(StringTable.bi(13330), DisplayName, ex, request));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorHandler.bs_.a(ex);
        }
    }

    #endregion

    #region private methods

    private bool HasKnownPrefix(ItemRequest a)
    {
        // The lowercased text is compared to each prefix, so a prefix with any uppercase letter
        // can never match.
        return KnownPrefixes.Where(q => a.h.ToLowerInvariant().StartsWith(q)).Any();
    }

    private bool ContainsMarker(ItemRequest a)
    {
        // A single excluded marker vetoes the match even when several markers are present.
        return Markers.Where(q => a.h.ToLowerInvariant().Contains(q)).Any() && !ExcludedMarkers.Where(q => a.h.ToLowerInvariant().Contains(q)).Any();
    }

    private bool MatchesMarkerPair(ItemRequest a, out string b)
    {
        // Both strings of one pair must appear, in any order; strings from two different pairs do
        // not combine.
        bool matched = MarkerPairs.Any(tuple => a.h.ToLowerInvariant().Contains(tuple.Item1) && a.h.ToLowerInvariant().Contains(tuple.Item2));
        b = BlockEntry.abo;
        if (!matched)
        {
            return false;
        }
        // A failed resolve still returns true, and the caller then gets the abo default.
        if (ResolveValue(a, out string c))
        {
            b = c;
        }
        return matched;
    }

    private bool ResolveValue(ItemRequest a, out string b)
    {
        // If the keyed value exists and passes IsValidValue it wins; otherwise b keeps whatever
        // the lookup set, and the command-line fallback may overwrite it.
        if (a.b(ItemKeys.g, out b))
        {
            if (IsValidValue(b))
            {
                return true;
            }
        }
        string replaced = a.ac_?.Replace(StringTable.bi(14286), StringTable.bi(12832));
        // The text is first rewritten by a single Replace, then split into tokens; token index 1
        // follows the first token, e.g. tokens ["x","y"] give "y".
        string[] cl = replaced == null ? null : CommandLineParser.c(replaced);
        if (!ArrayHelper.c(cl) && cl.Length > 1)
        {
            b = cl[1];
        }
        return IsValidValue(b);
    }

    private bool IsValidValue(string a)
    {
        // Rejects null, empty and one fixed table string.
        return !string.IsNullOrEmpty(a) && StringTable.bi(11752) != a;
    }

    private bool HasSecondaryPrefix(ItemRequest a)
    {
        return a.h.ToLowerInvariant().StartsWith(SecondaryPrefix);
    }

    private bool TryExtractValue(ItemRequest a, ref BlockEntry b)
    {
        // Two conditions must both hold: h has the required prefix (case-insensitive) and ac_
        // starts with a table string (compared in upper case).
        if (!a.h.ToLowerInvariant().StartsWith(RequiredPrefix))
        {
            return false;
        }
        if (!a.ac_.ToUpperInvariant().StartsWith(StringTable.bi(11737)))
        {
            return false;
        }
        // The prefix is cut by length from the original ac_, so the rest keeps its casing; a
        // 3-character prefix on "XYZabc" leaves "abc". Because b is passed by ref, this changes
        // the caller's entry.
        b.j = a.ac_.Substring(StringTable.bi(11737).Length);
        return true;
    }

    #endregion

    #region constants

    private static readonly string[] KnownPrefixes = { StringTable.bi(11509), StringTable.bi(11110) };

    private static readonly string RequiredPrefix = StringTable.bi(11079);

    private static readonly string SecondaryPrefix = StringTable.bi(11008);

    private static readonly string[] Markers = { StringTable.bi(10915), StringTable.bi(10905), StringTable.bi(10828) };

    private static readonly string[] ExcludedMarkers = { StringTable.bi(10791) };

    /// <summary>
    /// Both pairs share the same second string, so they differ only in the first.
    /// </summary>
    private static readonly Tuple<string, string>[] MarkerPairs =
    {
        new Tuple<string, string>(StringTable.bi(9685), StringTable.bi(9694)),
        new Tuple<string, string>(StringTable.bi(9634), StringTable.bi(9694))
    };

    #endregion
}
