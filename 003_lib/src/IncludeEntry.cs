/// <summary>
/// An entry split at "=" that accepts values its glob pattern matches.
/// </summary>
internal sealed class IncludeEntry : Entry
{
    public IncludeEntry(string text) : base(text, "=") { }

    protected override bool Accepts(string value) => matcher.IsMatch(value);

    public override string ToString() => Key + '=' + Value;
}
