using System.Windows;
using System.Windows.Controls;

namespace Configuration
{
    /// <summary>
    /// About box: the program's name, its version and the service's version.
    /// </summary>
    internal sealed class gl : BaseDialog
    {
        public gl(string title)
        {
            Title = title;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, e) => CloseWithResult(true);
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = Version.CultureProtection });
            panel.Children.Add(new TextBlock { Text = Version.LongProtection });
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
