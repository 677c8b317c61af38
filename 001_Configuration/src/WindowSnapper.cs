using System;
using System.Windows;

namespace Configuration
{
    /// <summary>
    /// Keeps a window inside the work area: horizontally and/or vertically, after each move.
    /// </summary>
    internal static class WindowSnapper
    {
        public static void Attach(Window window, bool horizontal, bool vertical)
        {
            window.LocationChanged += (sender, e) =>
            {
                Rect area = SystemParameters.WorkArea;
                if (horizontal)
                    window.Left = Math.Max(area.Left, Math.Min(window.Left, area.Right - window.ActualWidth));
                if (vertical)
                    window.Top = Math.Max(area.Top, Math.Min(window.Top, area.Bottom - window.ActualHeight));
            };
        }
    }
}
