/// <summary>
/// An entry split at "!=" that accepts values its glob pattern does not match.
/// </summary>
internal sealed class ExcludeEntry : Entry
{
    public ExcludeEntry(string text) : base(text, "!=") { }

    protected override bool Accepts(string value) => !matcher.IsMatch(value);

    public override string ToString() => Key + "!=" + Value;
}
