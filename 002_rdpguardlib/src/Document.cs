internal sealed partial class Document
{
    public string name;

    /// <summary>
    /// Defaults to the machine code; CacheSession reads it outside bypass mode.
    /// </summary>
    public string version = LicenseApi.MachineCode;

    public string tag = string.Empty;

    public string label = string.Empty;
}
