/*
 * Shows a one-field dialog that starts with a given text and returns the edited text through
 * Value. A flag passed at construction chooses the subtitle, the help link and whether the
 * description is replaced with a localized string.
 */
using System.Windows;

namespace Configuration
{
    internal sealed partial class TextPromptDialog : BaseDialog
    {
        /// <summary>
        /// Fixed at construction; read by Subtitle and NavigationUrl.
        /// </summary>
        private readonly bool App;

        public string Value
        {
            // Reads the box live, so callers should read it only after ShowDialog returns true.
            get { return ValueBox.Text; }
        }

        public TextPromptDialog(string path, bool app = false)
        {
            App = app;

            InitializeComponent();

            ValueBox.Text = path;

            // Without the flag, the description keeps whatever text the layout gives it.
            if (app) DescriptionBlock.Text = rdpguard_ui.Strings.Localize(StringDecoder.dna(20113));

            BindEvents();
        }

        protected override string Subtitle
        {
            get { return !App ? StringDecoder.dna(18156) : StringDecoder.dna(17958); }
        }

        protected override string NavigationUrl
        {
            get { return !App ? AppResources.Labels.tg : AppResources.e.tr; }
        }

        private void BindEvents()
        {
            OkButton.Click += OkButton_Click;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWithResult(true);
        }
    }
}
