/*
 * Thin int wrapper over a shared DelimitedArrayParser. ParseInts accepts every parsed int,
 * including zero and negatives, unlike UShortArrayCodec, which drops zero. For example, items 5,
 * -1 and 5 yield [5, -1].
 */
#region Using Directives


#endregion

public static class IntArrayCodec
{
    private static readonly DelimitedArrayParser<int> parser = new DelimitedArrayParser<int>();

    public static string ToDelimited(int[] trustedNetworksArray)
    {
        return parser.Join(trustedNetworksArray);
    }

    public static string Format(int[] portsArray)
    {
        return parser.FormatList(portsArray, ex.GetString(28497), ex.GetString(28500));
    }

    public static int[] ParseInts(string newNetworksString, int[] defaultNetworksArray)
    {
        return parser.ParseDistinct(newNetworksString,
            defaultNetworksArray,
            delegate(string network, out int networkValue) { return int.TryParse(network, out networkValue); },
            delegate(int network) { return true; });
    }
}
