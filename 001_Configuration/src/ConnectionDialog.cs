/*
 * Edits a ValueSet: the constructor shows the given options, and CurrentOptions builds a new set
 * from the check box and from the text parsed by ShortArrayCodec. Each click or text change
 * re-runs UpdateControls, and OK closes with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Configuration
{
   sealed partial class ConnectionDialog : BaseDialog
   {
      protected override String Subtitle => StringDecoder.Decode(22564);

      protected override String NavigationUrl => ResourceKeys.ConnectionHelpUrl;

      public ConnectionDialog( ValueSet x )
      {
         InitializeComponent();
         ShowOptions( x );
         // Attaches only this dialog's control handlers; the base constructor has already run its
         // own private AttachHandlers.
         AttachHandlers();
      }
      /// <summary>
      /// Built fresh on each read, so it reflects the controls at that moment.
      /// </summary>
      public ValueSet CurrentOptions => new ValueSet()
      {
         Enabled = OptionCheckBox.IsChecked.GetValueOrDefault(),
         Values = ShortArrayCodec.Parse( ValueTextBox.Text, null )
      };

      void ShowOptions( ValueSet a )
      {
         OptionCheckBox.IsChecked = a.Enabled;
         ValueTextBox.Text = ShortArrayCodec.Format( a.Values );
         UpdateControls();
      }
      void AttachHandlers()
      {
         OptionCheckBox.Click += new RoutedEventHandler( OnOptionClicked );
         ValueTextBox.TextChanged += new TextChangedEventHandler( tb_TextChanged );
         OkButton.Click += new RoutedEventHandler( OnOkClicked );
      }
      void UpdateControls()
      {
         // Checking the option disables the details panel and enables OK by itself; unchecked, OK
         // needs at least one parsed value, so text that parses to nothing keeps it disabled.
         DetailsPanel.IsEnabled = !OptionCheckBox.IsChecked.GetValueOrDefault();
         OkButton.IsEnabled = OptionCheckBox.IsChecked.GetValueOrDefault() ||
               System.Linq.Enumerable.Any( ShortArrayCodec.Parse( ValueTextBox.Text, null ) );
      }

      void OnOptionClicked( Object _, RoutedEventArgs __ ) =>
         UpdateControls();

      void tb_TextChanged( Object _, TextChangedEventArgs __ ) =>
         UpdateControls();

      void OnOkClicked( Object _, RoutedEventArgs __ ) =>
         CloseWithResult( true );
   }
}
