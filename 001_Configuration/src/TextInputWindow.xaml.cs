/*
 * Shows a text box preloaded with the given text and hands its contents back through Value after
 * OK closes the dialog with a true result.
 */
namespace Configuration
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// Interaction logic for TextInputWindow.xaml
    /// </summary>
    internal sealed partial class TextInputWindow : BaseDialog
    {
        public TextInputWindow(string text)
        {
            InitializeComponent();
            this.SetMaxHeight(text);

            this.InitHandlers();
        }

        public string Value { get { return ValueBox.Text; } }
        protected override string Subtitle =>  "";

        protected override string NavigationUrl => AppResources.Labels.tj;

        private void SetMaxHeight(string text)
        {
            var rect = System.Windows.SystemParameters.WorkArea;
            this.MaxHeight = rect.Height;
            this.ValueBox.Text = text;

            // MaxHeight is set first so these clamps use the work-area height. With Height 900 and
            // a work area of 700, Height becomes 700, and MinHeight is lowered the same way.
            this.MinHeight = Math.Min(this.MinHeight, this.MaxHeight);
            this.Height = Math.Min(this.Height, this.MaxHeight);
        }
        private void InitHandlers() =>
            this.OkButton.Click += new RoutedEventHandler((s, e) => this.CloseWithResult(true));
    }
}
