/// <summary>
/// Uint flags where Bit0 is 1 and Bit28 is 1 &lt;&lt; 28.
/// </summary>
public enum ProviderFlags : uint
{
    None = 0,
    Bit0 = 1u,
    Bit28 = 268435456u
}
