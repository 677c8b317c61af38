/// <summary>
/// Exposes three labels, each fetched from StringTable.bj by fixed index on every access.
/// </summary>
static class TextLabels
{
    public static string PrimaryText { get { return StringTable.bj(49827); } }
    public static string SecondaryText { get { return StringTable.bj(49873); } }
    public static string TertiaryText { get { return StringTable.bj(49908); } }
}
