/// <summary>
/// Five fixed uint codes, each member named after its own value.
/// </summary>
public enum Category : uint
{
    Value4097 = 4097u,
    Value4098 = 4098u,
    Value16389 = 16389u,
    Value20483 = 20483u,
    Value24580 = 24580u
}
