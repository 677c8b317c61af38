/*
 * Defines WPF dialog pieces: a wrapper that turns an audit record into display text, a text box
 * whose measured height is capped at its MinHeight, a dialog that edits ProtocolOptions and a
 * dialog that edits Credentials. Each dialog fills its controls from the passed model in the
 * constructor, then hooks events. Each change recomputes visibility and the enabled state of the
 * confirm button. Clicking that button closes the dialog with a true result only while it is
 * enabled. Callers then read CurrentOptions or CredentialsModel.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using rdpguard_ui;

#nullable enable

namespace Configuration
{
	internal sealed class LogEntryView
	{
		private readonly AuditRecord entry;

		public LogEntryView( AuditRecord record )
		{
			entry = record;
		}

		public AuditRecord Record => entry;

		/// <summary>
		/// The display text is the record's Key and Type, each followed by a decoded string.
		/// </summary>
		public override string? ToString() => entry.Key + StringDecoder.Decode( 10357 ) + entry.Type + StringDecoder.Decode( 10204 );
	}

	// Just to have the textbox hug the content and not fill the dialog completely if there is more space available.
	internal sealed class HeightLimitedTextBox : TextBox
	{
		protected override Size MeasureOverride( Size a )
		{
			// Capping the available height makes the desired height never exceed MinHeight; with
			// 500 available and MinHeight 80, the box measures as if only 80 were offered.
			return base.MeasureOverride( new( a.Width, Math.Min( a.Height, MinHeight ) ) );
		}
	}

	internal sealed partial class ProtocolRulesDialog : BaseDialog
	{
		public ProtocolRulesDialog( ProtocolOptions a )
		{
			InitializeComponent();
			ProbeProtocolNames n;
			Rect r;
			// MaxHeight matches the work-area height, so the dialog cannot grow taller than the
			// usable screen area.
			this.MaxHeight = ( r = SystemParameters.WorkArea ).Height;

			ProtocolModeBox.ItemsSource = new[]
			{
				Strings.Localize( StringDecoder.Decode( 10236 ) ),
				Strings.Localize( StringDecoder.Decode( 10113 ) )
			};
			// Index 1 is the filtered mode, picked when saved protocols exist; CurrentOptions
			// emits an empty Protocols array for index 0, and UpdateProtocols shows the checkbox
			// panel only for index 1.
			ProtocolModeBox.SelectedIndex = a.Protocols.Length > 0 ? 1 : 0;

			// The known names are merged with the saved ones and deduplicated case-insensitively,
			// so a saved name missing from ProbeProtocolNames still gets a checkbox. With nothing
			// saved, only the box whose text equals the Rdp name is pre-checked, compared
			// case-sensitively.
			foreach( var p in ( n = ProbeProtocolNames.Instance ).Values.Concat( a.Protocols ).Distinct( StringComparer.OrdinalIgnoreCase ) )
				ProtocolsPanel.Children.Add(
					new CheckBox
					{
						Content = p,
						IsChecked = a.Protocols.Length == 0 ? p == n[Protocol.Rdp] : a.Protocols.Contains( p, StringComparer.OrdinalIgnoreCase ),
						Margin = new( 0, 0, 12, 8 ),
					}
				);

			PrimaryOptionCheck.IsChecked = a.Enforced;
			SecondaryOptionCheck.IsChecked = a.Debug;
			AddressFilterBox.Text = a.Target;
			LimitTimeCheck.IsChecked = a.TimeoutSeconds > 0;

			DurationUnitBox.ItemsSource = new[]
			{
				Strings.Localize( StringDecoder.Decode( 10159 ) ),
				Strings.Localize( StringDecoder.Decode( 10175 ) )
			};
			DurationUnitBox.SelectedIndex = 0;
			DurationBox.Maximum = 24 * 60 * 60;
			// Values are shown in seconds, the unit at index 0; a timeout of 0 shows 60, 300 shows
			// 300, and Math.Max keeps the value at least 1.
			DurationBox.Value = Math.Max( 1, a.TimeoutSeconds == 0 ? 60 : a.TimeoutSeconds );
			// Runs before the handlers are attached, so the initial visibility and button state
			// match the loaded options.
			UpdateProtocols();
			HookEvents();
			return;
		}

		public ProtocolOptions CurrentOptions
		{
			get
			{
				var r = new ProtocolOptions
				{
					Protocols = ProtocolModeBox.SelectedIndex != 0 ? ProtocolsPanel.Children.OfType<CheckBox>().Where( x => x.IsChecked ?? false ).Select( x => (string)x.Content ).ToArray() : [],
					Enforced = PrimaryOptionCheck.IsChecked ?? false,
					Debug = SecondaryOptionCheck.IsChecked ?? false,
					Target = AddressFilterBox.Text,
					TimeoutSeconds = LimitTimeCheck.IsChecked == true ? DurationBox.Value * ( DurationUnitBox.SelectedIndex != 0 ? 60 : 1 ) : 0
				};
				return r;
			}
		}

		protected override string Subtitle => StringDecoder.Decode( 10194 );
		protected override string NavigationUrl => AppResources.ProtocolLinks.RulesHelp;

		private void OnLoaded( object a, RoutedEventArgs b ) => UpdateMinHeight();
		private void OnRootSizeChanged( object a, SizeChangedEventArgs b ) => UpdateMinHeight();

		private void HookEvents( )
		{
			this.Loaded += OnLoaded;
			RootGrid.SizeChanged += OnRootSizeChanged;
			ContentPanel.SizeChanged += OnContentSizeChanged;
			ProtocolModeBox.SelectionChanged += OnProtocolModeChanged;
			// Handlers on the panel catch the Checked and Unchecked events that bubble up from
			// each checkbox added in the constructor.
			ProtocolsPanel.AddHandler( ToggleButton.CheckedEvent, new RoutedEventHandler( OnProtocolChecked ) );
			ProtocolsPanel.AddHandler( ToggleButton.UncheckedEvent, new RoutedEventHandler( OnProtocolUnchecked ) );
			LimitTimeCheck.Checked += OnLimitTimeChecked;
			LimitTimeCheck.Unchecked += OnLimitTimeUnchecked;
			DurationUnitBox.SelectionChanged += OnDurationUnitChanged;
			ConfirmButton.Click += OnConfirmClick;
		}

		private void DeferredUpdateMinHeight( )
		{
			UpdateMinHeight();
		}

		private void OnContentSizeChanged( object a, SizeChangedEventArgs b )
		{
			// The recalculation is queued on the dispatcher instead of running inside the
			// size-change handler.
			Dispatcher.BeginInvoke( new Action( DeferredUpdateMinHeight ) );
		}

		private void UpdateMinHeight( )
		{
			if( !IsLoaded || WindowState != WindowState.Normal )
				return;

			// The window height minus the scroll viewport plus the content height is the height
			// that shows all content without scrolling. For example, 400 − 250 + 300 gives 450,
			// which is then capped at MaxHeight.
			MinHeight = Math.Min( MaxHeight, Math.Ceiling( ActualHeight - ScrollHost.ActualHeight + ContentPanel.ActualHeight ) );
			return;
		}

		private void OnProtocolModeChanged( object a, SelectionChangedEventArgs b ) => UpdateProtocols();
		private void OnProtocolChecked( object a, RoutedEventArgs b ) => UpdateProtocols();
		private void OnProtocolUnchecked( object a, RoutedEventArgs b ) => UpdateProtocols();
		private void OnLimitTimeChecked( object a, RoutedEventArgs b ) => UpdateProtocols();
		private void OnLimitTimeUnchecked( object a, RoutedEventArgs b ) => UpdateProtocols();
		private void OnDurationUnitChanged( object a, SelectionChangedEventArgs b ) => DurationValueChanged();

		private void UpdateProtocols( )
		{
			// valid is false only in filtered mode with no box checked; that case disables Confirm
			// and shows the notice.
			bool filtered = ProtocolModeBox.SelectedIndex == 1,
				valid = !filtered || ProtocolsPanel.Children.OfType<CheckBox>().Any( x => x.IsChecked ?? false ), limited = ( LimitTimeCheck.IsChecked ?? false );
			ProtocolsPanel.Visibility = filtered ? Visibility.Visible : Visibility.Collapsed;
			NoProtocolsNotice.Visibility = valid ? Visibility.Collapsed : Visibility.Visible;
			ConfirmButton.IsEnabled = valid;
			DurationPanel.Visibility = limited ? Visibility.Visible : Visibility.Collapsed;
			ProtocolHintText.Text = Strings.Localize( limited ? StringDecoder.Decode( 9880 ) : StringDecoder.Decode( 9971 ) );
		}

		/// <summary>
		/// The cap stays at one day in either unit: 86400 seconds, or 1440 minutes.
		/// </summary>
		private void DurationValueChanged( ) => DurationBox.Maximum = 24 * 60 * 60 / ( DurationUnitBox.SelectedIndex == 0 ? 1 : 60 );

		private void OnConfirmClick( object a, RoutedEventArgs b )
		{
			// Re-checking IsEnabled means the dialog closes with true only when the protocol
			// selection is valid.
			if( ConfirmButton.IsEnabled )
				CloseWithResult( true );
			return;
		}
	}

	internal sealed partial class LoginDialog : BaseDialog
	{
		private readonly bool isEdit;
		private readonly Credentials credentials;

		public LoginDialog( Credentials a )
		{
			isEdit = a != null;
			// A non-null argument means editing, and the dialog works on an object rebuilt from
			// its XML; otherwise it starts from a new Credentials.
			credentials = isEdit ? Credentials.FromXml( a!.ToXml() ) : new();
			InitializeComponent();
			Rect r;
			this.MaxHeight = ( r = SystemParameters.WorkArea ).Height;
			Title = Strings.Localize( isEdit ? StringDecoder.Decode( 9654 ) : StringDecoder.Decode( 9819 ) );
			TitleText.Text = Title;
			DescriptionText.Text = Strings.Localize( isEdit ? StringDecoder.Decode( 9474 ) : StringDecoder.Decode( 9594 ) );
			SubtitleText.Text = Strings.Localize( StringDecoder.Decode( 9511 ) );
			HeaderImage.Source = isEdit ? EditLogoImage.Source : LogoImage.Source;
			RememberCheck.IsChecked = credentials.UseSsl;
			AccountTextBox.Text = credentials.Server;
			TimeoutBox.Value = credentials.Port;
			PasswordInput.ApplyState( credentials.Password, credentials.Options );
			// UpdateOk reads only AccountTextBox and PasswordInput, so setting the username after
			// it does not change the result.
			UpdateOk();
			UsernameTextBox.Text = credentials.Username;
			HookEvents();
		}

		public Credentials CredentialsModel => credentials;

		protected override string Subtitle => StringDecoder.Decode( 9912 );
		protected override string NavigationUrl => isEdit ? AppResources.AccountLinks.EditHelp : AppResources.AccountLinks.AddHelp;

		private void OnLoaded( object a, RoutedEventArgs b ) => FitToElement( RootGrid );
		private void OnRootSizeChanged( object a, SizeChangedEventArgs b ) => FitToElement( RootGrid );
		private void OnAccountTextChanged( object a, TextChangedEventArgs b ) => UpdateOk();
		private void OnPasswordStateChanged( object a, EventArgs b ) => UpdateOk();

		private void HookEvents( )
		{
			this.Loaded += OnLoaded;
			RootGrid.SizeChanged += OnRootSizeChanged;
			AccountTextBox.TextChanged += OnAccountTextChanged;
			PasswordInput.StateChanged += OnPasswordStateChanged;
			SaveButton.Click += OnSaveClick;
			return;
		}

		/// <summary>
		/// Save stays enabled only while the account text is non-empty and PasswordInput reports
		/// CanSubmit.
		/// </summary>
		private void UpdateOk( ) => SaveButton.IsEnabled = !string.IsNullOrEmpty( AccountTextBox.Text ) && PasswordInput.CanSubmit;

		private void OnSaveClick( object a, RoutedEventArgs b )
		{
			// Returning early leaves the credentials object untouched unless the save is valid.
			if( !SaveButton.IsEnabled )
				return;

			credentials.Server = AccountTextBox.Text;
			// TimeoutBox holds the port and is cast to ushort on save.
			credentials.Port = (ushort)TimeoutBox.Value;
			credentials.Username = UsernameTextBox.Text;
			credentials.Options = PasswordInput.StateSnapshot;
			credentials.Password = PasswordInput.Password;
			credentials.UseSsl = RememberCheck.IsChecked ?? false;
			CloseWithResult( true );
			return;
		}
	}
}
