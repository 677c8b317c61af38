namespace Configuration
{
    /// <summary>
    /// How a probe finds its targets (ProbeBase.Mode). The default value lists address ranges;
    /// the windows offer it as the first of two choices.
    /// </summary>
    public enum ProbeMode
    {
        Unknown = -1,
        Ranges = 0,
        SingleEndpoint = 1,
        First = Ranges, Primary = Ranges, Auto = Ranges, lg = Ranges,
        Second = SingleEndpoint, Secondary = SingleEndpoint, Manual = SingleEndpoint
    }
}
