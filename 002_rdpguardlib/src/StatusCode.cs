/// <summary>
/// Uint codes 0 through 18, then 255 through 259, with 19 to 254 unnamed; FilterCondition.ValueType
/// uses them to tag which union field holds the value.
/// </summary>
public enum StatusCode : uint
{
    Code0 = 0,
    Code1 = 1u,
    Code2 = 2u,
    Code3 = 3u,
    Code4 = 4u,
    Code5 = 5u,
    Code6 = 6u,
    Code7 = 7u,
    Code8 = 8u,
    Code9 = 9u,
    Code10 = 10u,
    Code11 = 11u,
    Code12 = 12u,
    Code13 = 13u,
    Code14 = 14u,
    Code15 = 15u,
    Code16 = 16u,
    Code17 = 17u,
    Code18 = 18u,
    Code255 = byte.MaxValue,
    Code256 = 256u,
    Code257 = 257u,
    Code258 = 258u,
    Code259 = 259u
}
