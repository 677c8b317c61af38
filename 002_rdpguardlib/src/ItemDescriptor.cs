sealed partial class ItemDescriptor
{
    public long Timestamp;

    public string Title = string.Empty;

    public string Description = string.Empty;

    public string[] Tags = new string[0];

    public string Category = string.Empty;

    public string[] Aliases = new string[0];

    public string Author = string.Empty;

    public string Version = string.Empty;

    public int Priority = 1;

    public string Location = string.Empty;

    public string Source = string.Empty;

    /// <summary>
    /// The private constructor means instances can only be created inside this class, including its
    /// other partial parts.
    /// </summary>
    private ItemDescriptor() { }
}
