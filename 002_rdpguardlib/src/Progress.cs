/// <summary>
/// Values 0 through 2, with Unknown mapped to -1.
/// </summary>
public enum Progress
{
    Value0 = 0,
    Value1 = 1,
    Value2 = 2,
    Unknown = -1
}
