/// <summary>
/// Pairs an int tag with an object value, which boxes any value type stored in it.
/// </summary>
internal struct TaggedValue
{
    public int Tag;

    public object Value;
}
