/*
 * Ushort wrapper over a shared DelimitedArrayParser, used by BlockingSettings for its patterns.
 * Zero is rejected by the filter, and negative or above-65535 items fail TryParse. For example, 0,
 * 80, 70000 and 80 yield [80].
 */
#region Using Directives


#endregion

public static class UShortArrayCodec
{
    private static readonly DelimitedArrayParser<ushort> parser = new DelimitedArrayParser<ushort>();

    public static string ToDelimited(ushort[] whiteListedPorts)
    {
        return parser.Join(whiteListedPorts);
    }

    public static string Format(ushort[] portsArray)
    {
        return parser.FormatList(portsArray, ex.GetString(28518), ex.GetString(28523));
    }

    public static ushort[] ParseUShorts(string newPortsString, ushort[] defaultPortsArray)
    {
        return parser.ParseDistinct(newPortsString,
            defaultPortsArray,
            delegate(string port, out ushort portValue) { return ushort.TryParse(port, out portValue); },
            delegate(ushort port) { return port != 0; });
    }
}
