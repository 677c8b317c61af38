/// <summary>
/// Three values 0, 1 and 2, with no Unknown member.
/// </summary>
public enum Stage
{
    Value0 = 0,
    Value1 = 1,
    Value2 = 2
}
