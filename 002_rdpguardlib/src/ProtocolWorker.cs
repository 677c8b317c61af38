internal class ProtocolWorker : WorkerBase {
    protected override string Title {
        get {
            return pv.a(26408);
        }
    }
    protected override string Description {
        get {
            return this.Title + pv.a(26430) + dkk.g + pv.a(26565);
        }
    }

    internal ProtocolWorker(Context context) : base(context) {
        this.au = new string[] { pv.a(26571), pv.a(26594), pv.a(26500), pv.a(26539) };
        Source source = new Source(context.x[0]);
        source.dkz = new string[] { pv.a(26187) };
        this.dkk = source;
    }

    protected override void Run() {
        try {
            while (true) {
                nf.a<Request>(this.dkk.a(), this.OnRequest);
                System.Threading.Thread.Sleep(1000);
            }
        }
        catch (System.Exception x) {
            kt.bn_.a(x);
        }
    }

    private void Process(Request request) {
        try {
            if (request.g == default(RecordKind)) {
                this.Classify(request);
            }
            else if (request.g == RecordKind.b) {
                this.ExtractUser(request);
            }
        }
        catch {
            nu.j(string.Format(pv.a(26189), this.Title, request));
        }
    }

    private void ExtractUser(Request request) {
        try {
            string user = null;
            switch (request.dkm) {
                case MatchKind.b: this.ParseAuth(request, out user); break;
                case MatchKind.d: this.ParseSecondToken(request.f, out user); break;
                case MatchKind.e: this.ParseThirdToken(request.f, out user); break;
            }

            if (!string.IsNullOrEmpty(user)) {
                this.e(request.c, user);
            }
        }
        catch (System.Exception ex) {
            nu.j(string.Format(pv.a(26216), this.Title, request, ex));
        }
    }

    private void Classify(Request request) {
        TypeRef item = new TypeRef() {
            czd = request.e,
            j = this.f(request.c)
        };

        if (this.MatchesFirstPrefix(request)) { this.b(dkf, item); }
        if (this.MatchesKnownCommand(request)) { this.b(dkg, item); }
        if (this.MatchesSecondPrefix(request)) { this.b(dkh, item); }
        if (this.MatchesThirdPrefix(request)) { this.b(dki, item); }
        if (this.ContainsMarker(request)) { this.b(dkj, item); }
    }

    private void ParseAuth(Request request, out string user) {
        user = null;
        var parts = request.f.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 3 && parts[1].ToUpperInvariant() == pv.a(26139)) {
            if (parts[2].ToUpperInvariant() == pv.a(26140)) {
                var fields = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(parts[3])).Split(new char[] { '\0' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length > 0) {
                    user = fields[0];
                }
                return;
            }
        }

        if (parts.Length > 2) {
            if (parts[1].ToUpperInvariant() == pv.a(26150)) {
                if (parts[2].ToUpperInvariant().StartsWith(pv.a(26155))) {
                    this.c(request.c);
                    user = parts.Length > 3 ? parts[3] : parts[2].Substring(pv.a(26155).Length);
                    user = user.Trim(new char[] { '<', '>' });
                    return;
                }
            }
        }

        if (parts.Length > 1) {
            if (parts[1].ToUpperInvariant() == pv.a(26139)) {
                this.c(request.c);
                return;
            }

            if (this.d(request.c)) {
                try {
                    user = parts.Length > 2 ? parts[1] : System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(parts[1]));
                }
                catch (System.FormatException) {
                    user = TypeRef.czc;
                }
            }
        }
    }

    private void ParseSecondToken(string text, out string user) {
        user = null;
        var parts = text.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 2) {
            if (parts[1].ToUpperInvariant() == pv.a(26159)) {
                user = parts[2].Trim(new char[] { '"' });
            }
        }
    }

    private void ParseThirdToken(string text, out string user) {
        user = null;
        var parts = text.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 4) {
            if (parts[2].ToUpperInvariant() == pv.a(26160)) {
                user = parts[3].Trim(new char[] { '"' });
            }
        }
    }

    private bool MatchesFirstPrefix(Request request) {
        return (request.dkm == MatchKind.b && request.f.ToUpperInvariant().StartsWith(pv.a(26170)));
    }

    private bool MatchesKnownCommand(Request request) {
        return (request.dkm == MatchKind.b && System.Linq.Enumerable.Any<string>(this.au, x => request.f.ToUpperInvariant().StartsWith(x)));
    }

    private bool MatchesSecondPrefix(Request request) {
        return (request.dkm == MatchKind.b && request.f.ToUpperInvariant().StartsWith(pv.a(26330)));
    }

    private bool MatchesThirdPrefix(Request request) {
        return (request.dkm == MatchKind.d && request.f.ToUpperInvariant().StartsWith(pv.a(26240)));
    }

    private bool ContainsMarker(Request request) {
        return (request.dkm == MatchKind.e && request.f.ToUpperInvariant().Contains(pv.a(26281)));
    }

    private void OnRequest(Request request) {
        this.Process(request);
    }
}
