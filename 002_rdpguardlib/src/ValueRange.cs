/// <summary>
/// Holds Lower and Upper fields, both of type v.
/// </summary>
public struct ValueRange
{
    public v Lower;

    public v Upper;
}
