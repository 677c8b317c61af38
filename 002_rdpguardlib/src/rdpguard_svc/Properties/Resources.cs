namespace rdpguard_svc.Properties
{
    /// <summary>
    /// Strings of the installer's resource file, which is not in the repository: each one is a
    /// placeholder made from its resource name.
    /// </summary>
    internal static class Resources
    {
        internal static string settings_default_url => nameof(settings_default_url);

        internal static string settings_unknown_conf_fmt => nameof(settings_unknown_conf_fmt);

        internal static string geoip_update_firehose_exception => nameof(geoip_update_firehose_exception);

        internal static string geoip_update_save_exception => nameof(geoip_update_save_exception);

        internal static string geoip_update_save_error => nameof(geoip_update_save_error);

        internal static string geoip_update_fetch_error => nameof(geoip_update_fetch_error);

        internal static string geoip_update_invoke_exception => nameof(geoip_update_invoke_exception);

        internal static string geoip_update_unknown_version => nameof(geoip_update_unknown_version);

        internal static string geoip_update_too_many_callbacks => nameof(geoip_update_too_many_callbacks);
    }
}
