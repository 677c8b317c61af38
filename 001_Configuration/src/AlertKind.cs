namespace Configuration
{
    /// <summary>
    /// Kind of a route's endpoint (Endpoint2.Type). The numbers are stored in route XML.
    /// dz is the fallback for unknown values.
    /// </summary>
    public enum AlertKind
    {
        dz = -1,
        hs = 0, ht, hu, hv, hw, hx, hy, hz,
        Other,
        Windows
    }
}
