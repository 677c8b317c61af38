using System;
using System.Globalization;
using System.Threading;

namespace Configuration
{
    /// <summary>
    /// The interface language (region) the user picked from the menu, kept in the UI settings
    /// (AppSettings2.MessageSetting; empty means the system language).
    /// </summary>
    internal static class CultureHelper
    {
        private static ConfigNode Setting => AppSettings2.Instance.MessageSetting;

        public static CultureInfo CurrentCulture
        {
            get
            {
                string name = Setting.Value;
                if (!string.IsNullOrEmpty(name))
                {
                    try
                    {
                        return CultureInfo.GetCultureInfo(name);
                    }
                    catch (CultureNotFoundException)
                    {
                    }
                }
                return CultureInfo.InstalledUICulture;
            }
        }

        /// <summary>
        /// True when the user picked a language instead of following the system.
        /// </summary>
        public static bool IsFixedCulture => !string.IsNullOrEmpty(Setting.Value);

        public static void ApplyCulture()
        {
            CultureInfo culture = CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        public static bool IsRegion(string name) => string.Equals(Setting.Value ?? string.Empty, name ?? string.Empty, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// False when the name is already the current one or names no known culture.
        /// </summary>
        public static bool TrySetRegion(string name)
        {
            if (IsRegion(name))
                return false;
            if (!string.IsNullOrEmpty(name))
            {
                try
                {
                    CultureInfo.GetCultureInfo(name);
                }
                catch (CultureNotFoundException)
                {
                    return false;
                }
            }
            Setting.Value = name ?? string.Empty;
            AppSettings2.Instance.Save();
            return true;
        }

        /// <summary>
        /// Suffix of the resource key for the count form of a number: "One", "Few" or "Many" for
        /// the East Slavic languages, "One" or "Many" for the others.
        /// </summary>
        public static string NumberToWords(long number)
        {
            long n = Math.Abs(number);
            switch (CurrentCulture.TwoLetterISOLanguageName)
            {
                case "ru":
                case "uk":
                case "be":
                    if (n % 10 == 1 && n % 100 != 11)
                        return "One";
                    if (n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 12 || n % 100 > 14))
                        return "Few";
                    return "Many";
                default:
                    return n == 1 ? "One" : "Many";
            }
        }

        /// <summary>
        /// Texts are shown as the resources hold them.
        /// </summary>
        public static string Transliterate(string value) => value;
    }
}
