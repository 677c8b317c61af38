using System;
using System.Collections.Generic;
using System.Windows;

namespace Configuration
{
    /// <summary>
    /// Reopens each dialog where it was last closed in this session, keyed by its subtitle.
    /// </summary>
    internal static class WindowPlacement
    {
        private static readonly Dictionary<string, Rect> placements = new Dictionary<string, Rect>();

        public static void TrackPlacement(Window window, Func<string> key)
        {
            if (placements.TryGetValue(key(), out Rect rect))
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = rect.Left;
                window.Top = rect.Top;
            }
            window.Closed += (sender, e) => placements[key()] = new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
        }
    }
}
