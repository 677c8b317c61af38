using System.Linq;
using System;

internal class TextLogWorker : WorkerBase {
    protected override string Title {
        get {
            return pv.a(22987);
        }
    }
    protected override string Description {
        get {
            return this.Title + pv.a(23006) + dkv.v_ + pv.a(23013);
        }
    }

    internal TextLogWorker(Context context) : base(context) {
        this.ay = new string[] { pv.a(23019), pv.a(23026) };
        this.az = new string[] { pv.a(23036), pv.a(22943) };
        this.dkv = new Catalog(context.x[0]);
    }

    protected override void Run() {
        while (true) {
            System.Threading.Thread.Sleep(1000);
            var lines = this.dkv.a();
            for (int index = 0; index < lines.Length; index++) {
                var line = lines[index];
                try {
                    TypeRef item;
                    if (this.TryParseAfter(line, pv.a(22948), out item)) {
                        this.b(dkr, item); continue;
                    }

                    if (this.TryParseAfter(line, pv.a(22975), out item)) {
                        this.b(dkp, item); continue;
                    }

                    if (this.TryParseAfter(line, pv.a(22615), out item)) {
                        this.b(this.av, item); continue;
                    }

                    if (this.TryParseAfter(line, pv.a(22647), out item)) {
                        this.b(dkq, item); continue;
                    }

                    if (this.MatchesFirst(line, out item)) {
                        this.b(this.q, item); continue;
                    }

                    if (this.MatchesSecond(line, out item)) {
                        this.b(dks, item); continue;
                    }

                    if (this.MatchesThird(line, out item)) {
                        this.b(dkq, item); continue;
                    }

                    if (this.MatchesFifth(line, out item)) {
                        this.b(dkr, item); continue;
                    }

                    if (this.MatchesFourth(line, out item)) {
                        this.b(dkp, item); continue;
                    }

                    if (this.TryParsePair(line, out item)) {
                        this.b(dkt, item); continue;
                    }

                    if (this.TryParseListed(line, out item)) {
                        this.b(this.aw, item); continue;
                    }

                    if (this.TryParseAddress(line, out item)) {
                        this.b(this.ax, item); continue;
                    }

                    if (this.TryParseBracketed(line, out item)) {
                        this.b(dku, item); continue;
                    }
                }
                catch (Exception ex) {
                    nu.j(string.Format(pv.a(22542), this.Title, ex, line));
                }
            }
        }
    }

    private bool TryParseAfter(string line, string marker, out TypeRef item) {
        item = new TypeRef();
        if (!line.Contains(marker)) {
            return false;
        }

        int start = line.IndexOf(marker) + marker.Length;
        int end = line.IndexOf(' ', start + 1);
        if (-1 == end) end = line.Length;
        item.czd = LookupResult.i(line.Substring(start, end - start).Trim(new char[] { '.' }).Trim(new char[] { ',' }).Trim());

        if (line.Contains(pv.a(22565))) {
            int nameStart = line.IndexOf(pv.a(22565)) + pv.a(22565).Length;
            item.j = line.Substring(nameStart).Trim(new char[] { '.' }).Trim();
        }
        return (true);
    }

    private bool MatchesFirst(string line, out TypeRef item) {
        return (this.TryParseCommon(line, out item) && line.Contains(pv.a(22573)));
    }

    private bool MatchesSecond(string line, out TypeRef item) {
        return (this.TryParseCommon(line, out item) && line.Contains(pv.a(22591)));
    }

    private bool MatchesThird(string line, out TypeRef item) {
        return (this.TryParseCommon(line, out item) && line.Contains(pv.a(22728)));
    }

    private bool MatchesFourth(string line, out TypeRef item) {
        return (this.TryParseCommon(line, out item) && line.Contains(pv.a(22732)));
    }

    private bool MatchesFifth(string line, out TypeRef item) {
        return (this.TryParseCommon(line, out item) && line.Contains(pv.a(22737)));
    }

    private bool TryParseCommon(string line, out TypeRef item) {
        item = new TypeRef();

        bool hasMarker = line.Contains(pv.a(22746));
        bool hasPair = line.Contains(this.ay[0]) && line.Contains(this.ay[1]);
        if (hasPair || hasMarker) {
            int start = line.IndexOf(pv.a(22775)) + pv.a(22775).Length;
            item.czd = LookupResult.i(line.Substring(start).Trim(new char[] { '.' }).Trim());
            string marker;
            if (hasPair) marker = this.ay[0]; else { marker = pv.a(22746); }
            if (line.Contains(marker)) {
                int nameStart = line.IndexOf(marker) + marker.Length;
                int nameEnd = line.IndexOf(' ', nameStart + 1);
                item.j = line.Substring(nameStart, nameEnd - nameStart).Trim(new char[] { '.' }).Trim();
            }
            return (true);
        }
        return (false);
    }

    private bool TryParsePair(string line, out TypeRef item) {
        item = new TypeRef();
        if (line.Contains(this.az[0])) {
            if (line.Contains(this.az[1])) {
                int start = line.IndexOf(this.az[0]) + this.az[0].Length;
                int end = line.IndexOf(' ', start + 1);
                item.czd = LookupResult.i(line.Substring(start, end - start).Trim(new char[] { ',' }).Trim());
            }
        }
        return (item.czd.dm_);
    }

    private bool TryParseListed(string line, out TypeRef item) {
        item = new TypeRef();
        if (!line.Contains(pv.a(22668))) {
            return (false);
        }

        int start = line.IndexOf(pv.a(22693)) + pv.a(22693).Length;
        int end = line.IndexOf(' ', start + 1);
        item.czd = LookupResult.i(line.Substring(start, end - start).Trim(new char[] { '.' }).Trim(new char[] { ',' }).Trim());
        start = line.IndexOf(pv.a(22668)) + pv.a(22668).Length;
        int comma = line.IndexOf(',', start + 1);
        item.j = line.Substring(start, comma - start).Trim(new char[] { ',' }).Trim();
        return (true);
    }

    private bool TryParseAddress(string line, out TypeRef item) {
        item = new TypeRef();
        if (!line.Contains(pv.a(22710))) {
            return (false);
        }

        int start = line.IndexOf(pv.a(23394)) + pv.a(23394).Length;
        int end = line.IndexOf(' ', start + 1);
        item.czd = LookupResult.i(line.Substring(start, end - start).Trim(new char[] { '.' }).Trim(new char[] { ',' }).Trim());
        return (true);
    }

    private bool TryParseBracketed(string line, out TypeRef item) {
        item = new TypeRef();
        if (!line.Contains(pv.a(23407))) {
            return (false);
        }

        int start = line.IndexOf(pv.a(23407)) + pv.a(23407).Length;
        int end = line.IndexOf(' ', start + 1);
        item.j = line.Substring(start, end - start).Trim(new char[] { '<', '>', '.', ',' }).Trim();
        int addressStart = line.IndexOf(pv.a(23316)) + pv.a(23316).Length;
        item.czd = LookupResult.i(line.Substring(addressStart).Trim(new char[] { '.' }).Trim(new char[] { ',' }).Trim());
        return (true);
    }
}
