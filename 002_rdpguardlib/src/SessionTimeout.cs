/// <summary>
/// Passed as FwpmEngineOpen0's authnService argument; Infinite is uint.MaxValue, 0xFFFFFFFF.
/// </summary>
public enum SessionTimeout : uint
{
    Zero = 0,
    Short = 10u,
    Infinite = uint.MaxValue
}
