/*
 * Loads two settings through SettingsBase2.LoadFrom and turns them into a CodeHelper carrying only
 * Compressed and Mode.
 */
using System;

internal sealed class SessionReader : SettingsBase2
{
    private Setting compressedSetting;
    private Setting modeSetting;

    public SessionReader()
    {
        compressedSetting = new Setting(StringTable.Get(10204), (string)null);
        modeSetting       = new Setting(StringTable.Get(9295), (string)null);
        LoadFrom(1, string.Concat(StringTable.Get(9342).ToLowerInvariant(), StringTable.Get(9404)));
    }

    /// <summary>
    /// Both texts must be non-empty, otherwise it returns false with null options. On success every
    /// other CodeHelper field keeps its default, for example Timeout 30.
    /// </summary>
    public bool TryGetCacheOptions(out CodeHelper options)
    {
        options = null;
        if (string.IsNullOrEmpty(compressedSetting.Text) || string.IsNullOrEmpty(modeSetting.Text))
            return false;

        options = new CodeHelper() { Compressed = compressedSetting.BoolValue, Mode = modeSetting.IntValue };
        return true;
    }
}
