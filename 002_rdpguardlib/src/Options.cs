/// <summary>
/// Power-of-two uint values that combine by OR, e.g. Flag1 | Flag4 gives 5.
/// </summary>
public enum Options : uint
{
    None = 0,
    Flag1 = 1u,
    Flag2 = 2u,
    Flag4 = 4u,
    Flag8 = 8u,
    Flag16 = 0x10u,
    Flag32 = 0x20u,
    Flag64 = 0x40u
}
