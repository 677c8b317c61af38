namespace Configuration
{
    /// <summary>
    /// Versions written into the log and diagnostics: this program's (CultureProtection) and the
    /// service's, as last reported over the pipe (LongProtection, empty until then).
    /// </summary>
    internal static class Version
    {
        public static string CultureProtection => typeof(Version).Assembly.GetName().Version.ToString();

        public static string LongProtection { get; set; } = string.Empty;
    }
}
