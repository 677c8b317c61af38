/// <summary>
/// Three uint values, Zero to Two, numbered implicitly from 0.
/// </summary>
public enum Level : uint
{
    Zero,
    One,
    Two
}
