namespace Configuration
{
    /// <summary>
    /// Which ports a probe watches (ProbeBase.PortStrategy): the default ports, or the listed ones.
    /// </summary>
    public enum PortSelection
    {
        Default = 0,
        Any = Default, Primary = Default, Include = Default,
        Secondary = 1, Exclude = Secondary
    }
}
