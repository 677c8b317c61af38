namespace Configuration
{
    /// <summary>
    /// An IPv4 range of a manifest's include/exclude/override lists: first (je) and last (jf)
    /// address as numbers.
    /// </summary>
    public sealed class ManifestRule
    {
        public uint je;

        public uint jf;
    }
}
