/*
 * Mutable pair of an integer Id and an untyped object Value; the default Value is null.
 */
namespace Configuration;
internal struct RecordEntry
{
    public int Id;

    public object Value;
}
