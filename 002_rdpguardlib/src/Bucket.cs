/// <summary>
/// Pairs a label string with an array of item strings; holds no behavior.
/// </summary>
internal sealed class Bucket
{
    public string label;

    public string[] items;
}
