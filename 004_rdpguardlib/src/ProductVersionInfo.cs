using System;

public class ProductVersionInfo : VersionedResource
{
    #region Fields

    /// <summary>
    /// Engine versions from 8.4.0 up select the 64-bit native edition name and report the new
    /// format; anything below 8.4.0, such as 8.3.9, selects the 32-bit name.
    /// </summary>
    private static readonly System.Version NewFormatVersion = new System.Version(8, 4, 0);

    #endregion

    #region Properties

    /// <summary>
    /// Whether the engine version is 8.4 or higher.
    /// </summary>
    public bool SupportsNewFormat
    {
        get { return this.l >= NewFormatVersion; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Get engine version info as string.
    /// </summary>
    public string GetCurrentEditionName()
    {
        return GetEditionName(this.l);
    }

    /// <summary>
    /// Get engine version info as string.
    /// </summary>
    public string GetEditionName(System.Version version)
    {
        return this.a(version >= NewFormatVersion ? VersionState.isWin64Native : VersionState.isWin32);
    }

    #endregion
}
