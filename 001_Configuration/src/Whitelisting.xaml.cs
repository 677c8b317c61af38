/*
 * Shows a one-field dialog that starts with the given text. Value returns the box contents, and OK
 * closes the dialog with a true result. Its subtitle and help link are fixed.
 */
using System.Windows;

namespace Configuration
{
    internal sealed partial class SimpleInputDialog : BaseDialog
    {
        protected override string Subtitle
        {
            get { return StringDecoder.dna(17751); }
        }

        public SimpleInputDialog(string path)
        {
            InitializeComponent();
            ValueBox.Text = path;
            BindEvents();
        }

        public string Value
        {
            // Reads the box live; read it after ShowDialog returns true.
            get { return ValueBox.Text; }
        }

        protected override string NavigationUrl
        {
            get { return AppResources.Labels.tg; }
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
