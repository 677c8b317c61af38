/// <summary>
/// Stand-in for the second accessor name of the hidden string table; the same placeholders.
/// </summary>
public static class ex
{
    public static string GetString(int id)
    {
        return ResourceStringTable.GetString(id);
    }
}
