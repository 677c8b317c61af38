internal sealed class StatusArgs : RecordArgs
{
    /// <summary>
    /// Defaults to an empty string rather than null.
    /// </summary>
    internal string Label = string.Empty;
}
