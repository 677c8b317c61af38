/*
 * Lets the user edit a list of URLs as one line per entry. The constructor joins the given array
 * with newlines, and SelectedUrls splits the edited text back into an array after OK closes with a
 * true result.
 */
namespace Configuration
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for UrlListDialog.xaml
    /// </summary>
    internal sealed partial class UrlListDialog : BaseDialog
    {
        public UrlListDialog(string[] args)
        {
            InitializeComponent();

            this.InputBox.Text = String.Join(Environment.NewLine, args);
            InitHandlers();
        }

        public string[] SelectedUrls
        {
            get
            {
                // Empty text yields an empty array. Otherwise blank or whitespace-only lines are
                // dropped, but kept lines are not trimmed, so "a\r\n\r\nb " gives ["a", "b "].
                return string.IsNullOrEmpty(this.InputBox.Text)
                    ? new string[0]
                    : InputBox.Text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .ToArray();

            }
        }

        protected override string Subtitle =>  "";

        protected override string NavigationUrl => AppResources.Labels.ti;

        private void InitHandlers() =>
            this.OkButton.Click += new RoutedEventHandler((s, e) => this.CloseWithResult(true));
    }
}
