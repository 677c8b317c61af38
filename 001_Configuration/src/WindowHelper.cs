using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Configuration
{
    /// <summary>
    /// Applies the colour theme (SessionEvents.Current) to a window.
    /// </summary>
    internal static class WindowHelper
    {
        public static void Apply(Window window, int theme)
        {
            if (theme == 1)
            {
                window.Background = new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20));
                window.Foreground = Brushes.White;
            }
            else
            {
                window.ClearValue(Control.BackgroundProperty);
                window.ClearValue(Control.ForegroundProperty);
            }
        }
    }
}
