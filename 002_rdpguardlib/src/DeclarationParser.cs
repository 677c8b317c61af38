/*
 * Watches a line source for security log text and turns matching lines into ParsedReference items
 * holding an extracted value (ccd) and sometimes a second one (h). ProcessQueue polls the source
 * once a second and tests each line against a fixed chain of parsers. The first parser that
 * accepts a line decides which field is passed to c along with the item, so the chain's order
 * settles which field an ambiguous line gets. Every parser finds a marker with IndexOf, moves past
 * it and cuts up to the next space, comma or end of line.
 */
using System;

internal class DeclarationParser : HMailWatcherBase
{
    protected override string SourceName => "security_watcher_instance";
    protected override string DisplayName => string.Concat(SourceName, "_", cgp.o_, "[0..1]");
    internal DeclarationParser(ParserContext _ini) : base(_ini)
    {
        // Element 0 of each pair is also the point after which ParseSession and ParsePairedMarkers
        // begin cutting, so it must stay first.
        aj = new string[] { "Audit Failure", mc.a(2481) };
        ak = new string[] { "Audit Success", mc.a(2500) };
        cgp = new LineSource(_ini.ba);
    }


    protected override void ProcessQueue()
    {
        string[] entries;
        int i;
        while (true)
        {
            // The pause comes before each read, so the first batch is taken one second after start
            // and then one batch per second.
            System.Threading.Thread.Sleep(1000);
            entries = cgp.a();
            i = 0;
            while (i < entries.Length)
            {
                string ett = entries[i];
                // Any exception from a parser or from c is formatted with the source name and the
                // line and passed to ko.j, so one bad line does not end the loop.
                try
                {
                    if (ParseAfterKey(ett, mc.a(2555), out ParsedReference kek))
                        c(cgm, kek);

                    else if (ParseAfterKey(ett, mc.a(2532), out kek))
                        c(cgk, kek);

                    else if (ParseAfterKey(ett, mc.a(1548), out kek))
                        c(ag, kek);

                    else if (ParseAfterKey(ett, mc.a(1580), out kek))
                        c(cgl, kek);

                    else if (CheckSessionFirst(ett, out kek))
                        c(cgo, kek);

                    else if (CheckSessionSecond(ett, out kek))
                        c(cgn, kek);

                    else if (CheckSessionThird(ett, out kek))
                        c(cgl, kek);

                    else if (CheckSessionFifth(ett, out kek))
                        c(cgm, kek);

                    else if (CheckSessionFourth(ett, out kek))
                        c(cgk, kek);

                    else if (ParsePairedMarkers(ett, out kek))
                        c(ad, kek);

                    else if (ParseAddressAndHost(ett, out kek))
                        c(ah, kek);

                    else if (ParseAddressOnly(ett, out kek))
                        c(ai, kek);

                    else if (ParseHostAndAddress(ett, out kek))
                        c(ac, kek);
                }
                catch (Exception exc) { ko.j(string.Format(mc.a(1621), SourceName, exc, ett)); }
                i++;
            }
        }


    }

    private bool ParseAfterKey(string evl, string key, out ParsedReference item)
    {
        // The item is replaced even when the method returns false, so callers must use kek only
        // after a true result.
        item = new ParsedReference();
        if (!evl.Contains(key)) return false;

        int start = evl.IndexOf(key) + key.Length;
        int end = evl.IndexOf(' ', start + 1);
        if (-1 == end)
            end = evl.Length;
        item.ccd = evl.Substring(start, end - start).Trim('.').Trim(',').Trim();

        if (evl.Contains(mc.a(1658)))
        {
            start = evl.IndexOf(mc.a(1658)) + mc.a(1658).Length;
            item.h = evl.Substring(start).Trim('.').Trim();
        }
        return true;
    }

    private bool CheckSessionFirst(string evl, out ParsedReference item)
    {
        // ParseSession runs first, so item is filled even when the extra marker is missing and
        // false is returned.
        return ParseSession(evl, out item) && evl.Contains(mc.a(1650));
    }

    private bool CheckSessionSecond(string evl, out ParsedReference item)
    {
        return ParseSession(evl, out item) && evl.Contains(mc.a(1636));
    }

    private bool CheckSessionThird(string evl, out ParsedReference item)
    {
        return ParseSession(evl, out item) && evl.Contains(mc.a(1687));
    }

    private bool CheckSessionFourth(string evl, out ParsedReference item)
    {
        return ParseSession(evl, out item) && evl.Contains(mc.a(1683));
    }

    private bool CheckSessionFifth(string evl, out ParsedReference item)
    {
        return ParseSession(evl, out item) && evl.Contains(mc.a(1678));
    }

    private bool ParseSession(string evl, out ParsedReference item)
    {
        item = new ParsedReference();
        bool hasAlternative = evl.Contains(mc.a(1673));
        bool hasPair = evl.Contains(aj[0]) && evl.Contains(aj[1]);
        // A line is accepted if it holds both aj markers or the alternative marker; the single |
        // evaluates both flags, which makes no difference here.
        if (!(hasPair | hasAlternative)) return false;

        int start = evl.IndexOf(mc.a(1708)) + mc.a(1708).Length;
        // ccd takes everything after its marker up to the end of the line, not just one word.
        item.ccd = evl.Substring(start).Trim('.').Trim();

        // The pair wins when both kinds of marker appear, so h then starts after aj[0].
        string marker = hasPair ? aj[0] : mc.a(1673);
        if (evl.Contains(marker))
        {
            start = evl.IndexOf(marker) + marker.Length;
            int end = evl.IndexOf(' ', start + 1);
            item.h = evl.Substring(start, end - start).Trim('.').Trim();
        }
        return true;
    }

    private bool ParsePairedMarkers(string evl, out ParsedReference item)
    {
        item = new ParsedReference();
        if (evl.Contains(ak[0]) && evl.Contains(ak[1]))
        {
            int start = evl.IndexOf(ak[0]) + ak[0].Length;
            int end = evl.IndexOf(' ', start + 1);
            if (-1 == end)
                end = evl.Length;
            item.ccd = evl.Substring(start, end - start).Trim(',').Trim();
        }
        // Success depends on a non-empty value, not just on both markers being present, so a
        // marker directly followed by a comma yields false.
        return !string.IsNullOrEmpty(item.ccd);
    }

    private bool ParseAddressAndHost(string evl, out ParsedReference item)
    {
        item = new ParsedReference();
        if (!evl.Contains(mc.a(1747))) return false;

        int start = evl.IndexOf(mc.a(1786)) + mc.a(1786).Length;
        int end = evl.IndexOf(' ', start + 1);
        item.ccd = evl.Substring(start, end - start).Trim('.').Trim(',').Trim();

        int hostStart = evl.IndexOf(mc.a(1747)) + mc.a(1747).Length;
        // h ends at the first comma after its marker, unlike ccd, which ends at a space.
        int hostEnd = evl.IndexOf(',', hostStart + 1);
        item.h = evl.Substring(hostStart, hostEnd - hostStart).Trim(',').Trim();
        return true;
    }

    private bool ParseAddressOnly(string evl, out ParsedReference item)
    {
        item = new ParsedReference();
        if (!evl.Contains(mc.a(1773))) return false;

        int start = evl.IndexOf(mc.a(1793)) + mc.a(1793).Length;
        int end = evl.IndexOf(' ', start + 1);
        item.ccd = evl.Substring(start, end - start).Trim('.').Trim(',').Trim();
        return true;
    }

    private bool ParseHostAndAddress(string evl, out ParsedReference item)
    {
        item = new ParsedReference();
        if (!evl.Contains(mc.a(1844))) return false;

        int start = evl.IndexOf(mc.a(1844)) + mc.a(1844).Length;
        int end = evl.IndexOf(' ', start + 1);
        // Angle brackets are trimmed as well as dots and commas, so a value written as <name>
        // yields name.
        item.h = evl.Substring(start, end - start).Trim('<', '>', '.', ',').Trim();

        int addressStart = evl.IndexOf(mc.a(1867)) + mc.a(1867).Length;
        item.ccd = evl.Substring(addressStart).Trim('.').Trim(',').Trim();
        return true;
    }
}
