using System;

// Readers of the v2 settings text of five option slots. The other slots' readers (SettingsParser,
// DetailParser, ...) read base64 XML with hidden element names; the element names of these five are
// not in the source tree, so no v2 text is recognised for them and the current settings stay.

internal static class PageEntryParser
{
    public static bool TryParsePage(string text, out ServiceSettings settings)
    {
        settings = new ServiceSettings();
        return false;
    }
}

internal static class SessionEntryParser
{
    public static bool TryParseSession(string text, out FlagSettings settings)
    {
        settings = new FlagSettings();
        return false;
    }
}

internal static class SettingsEntryParser
{
    public static bool TryParseSettings(string text, out FilterSettings settings)
    {
        settings = new FilterSettings();
        return false;
    }
}

internal static class ItemEntryParser
{
    public static bool TryParseItem(string text, out ItemOptions settings)
    {
        settings = new ItemOptions();
        return false;
    }
}

internal static class ListEntryParser
{
    public static bool TryParseList(string text, out KeymapSnapshot settings)
    {
        settings = new KeymapSnapshot();
        return false;
    }
}
