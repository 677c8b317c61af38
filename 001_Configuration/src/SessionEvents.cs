using System;
using Microsoft.Win32;

namespace Configuration
{
    /// <summary>
    /// The colour theme of the windows: Current is 0 (light) or 1 (dark). The theme follows the
    /// system until the user picks one (deq); Changed tells open windows to apply it again.
    /// </summary>
    internal static class SessionEvents
    {
        private static int? chosenTheme;

        private static int systemTheme;

        public static event EventHandler Changed;

        public static bool AutoThemeEnabled => chosenTheme == null;

        public static int Current => chosenTheme ?? systemTheme;

        public static bool dew => Current == 1;

        public static void Initialize()
        {
            systemTheme = ReadSystemTheme();
        }

        public static void RefreshColorTheme()
        {
            systemTheme = ReadSystemTheme();
            dep();
        }

        public static void deq(int theme)
        {
            chosenTheme = theme;
            dep();
        }

        /// <summary>
        /// Applies the theme again in every open window.
        /// </summary>
        public static void dep()
        {
            Changed?.Invoke(null, EventArgs.Empty);
        }

        private static int ReadSystemTheme()
        {
            try
            {
                object value = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme", 1);
                return value is int light && light == 0 ? 1 : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
