/// <summary>
/// Only Value1 (1) and Unknown (-1); the default 0 has no name.
/// </summary>
public enum Toggle
{
    Value1 = 1,
    Unknown = -1
}
