/// <summary>
/// Values 0 through 5, with Unknown mapped to -1.
/// </summary>
public enum Category2
{
    Value0 = 0,
    Value1 = 1,
    Value2 = 2,
    Value3 = 3,
    Value4 = 4,
    Value5 = 5,
    Unknown = -1
}
