/// <summary>
/// Values 0 through 3, with Unknown mapped to -1.
/// </summary>
public enum Phase
{
    Value0 = 0,
    Value1 = 1,
    Value2 = 2,
    Value3 = 3,
    Unknown = -1
}
