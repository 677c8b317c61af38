/// <summary>
/// Values 1 and 2 plus Unknown as -1; a default Choice holds unnamed 0.
/// </summary>
public enum Choice
{
    Value1 = 1,
    Value2 = 2,
    Unknown = -1
}
