using System;
using System.Windows;
using System.Windows.Controls;

namespace Configuration
{
    /// <summary>
    /// Edits two lists of names (Verbose and Quiet), one name per line. ml and mm are the same
    /// lists under the names SettingsWindow reads.
    /// </summary>
    internal sealed class EditDialog : BaseDialog
    {
        private readonly TextBox verboseBox = new TextBox { AcceptsReturn = true, Height = 120, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        private readonly TextBox quietBox = new TextBox { AcceptsReturn = true, Height = 120, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        public EditDialog(string[] verbose, string[] quiet, string title)
        {
            Title = title;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            verboseBox.Text = string.Join(Environment.NewLine, verbose ?? new string[0]);
            quietBox.Text = string.Join(Environment.NewLine, quiet ?? new string[0]);
            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, e) => CloseWithResult(true);
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(verboseBox);
            panel.Children.Add(new Separator { Margin = new Thickness(0, 6, 0, 6) });
            panel.Children.Add(quietBox);
            panel.Children.Add(ok);
            Content = panel;
        }

        public string[] Verbose => Lines(verboseBox.Text);

        public string[] Quiet => Lines(quietBox.Text);

        public string[] ml => Verbose;

        public string[] mm => Quiet;

        private static string[] Lines(string text) => text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
    }
}
