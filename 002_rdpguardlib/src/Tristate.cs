/// <summary>
/// Neutral is 0 and therefore the default; Positive is 1, Negative -1.
/// </summary>
public enum Tristate
{
    Neutral = 0,
    Positive = 1,
    Negative = -1
}
