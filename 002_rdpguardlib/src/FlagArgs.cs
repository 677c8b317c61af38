internal sealed class FlagArgs : RecordArgs
{
    /// <summary>
    /// Defaults to false.
    /// </summary>
    internal bool IsSet;
}
