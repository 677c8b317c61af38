using System.Globalization;
using System.Linq;
using System;

/// <summary>
/// Static helper class for looking up regions
/// </summary>
public static class RegionNameLookup
{
    /// <summary>
    /// Gets the region's English name from the code.
    /// </summary>
    public static string GetEnglishRegionName(string code)
    {
        try
        {
            // RegionInfo throws ArgumentException for an unknown or neutral code, and also for an
            // empty code. A null code throws ArgumentNullException, which derives from it and is
            // therefore also caught.
            return new RegionInfo(code).EnglishName;
        }
        catch (ArgumentException)
        {
            return ResourceStrings.Lookup(64958) + code + ResourceStrings.Lookup(64944);
        }
    }
}
