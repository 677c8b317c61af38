/// <summary>
/// Stand-in for the hidden string table: the texts are not part of the source, so every entry
/// reads as a placeholder made from its number.
/// </summary>
public static class ResourceStringTable
{
    public static string GetString(int id)
    {
        return "s" + id;
    }
}
