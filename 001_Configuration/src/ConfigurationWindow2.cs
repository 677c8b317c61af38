using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using rdpguard_ui;
using Microsoft.Win32;

namespace Configuration
{
	internal sealed partial class ConfigurationWindow2 : BaseDialog
	{
		/// <summary>
		/// Working copy of the caller's setting, returned through Config after a successful save.
		/// </summary>
		private readonly ToggleSetting config;
		
		public ConfigurationWindow2( ToggleSetting setting )
		{
			this.InitializeComponent();

			// Serialize and recreate so unsaved edits never reach the caller's object.
			config = (ToggleSetting)ProbeBase.Create( typeof(ToggleSetting), setting.Serialize() );
			LoadSettings();
			AttachEvents();
		}
		public ToggleSetting Config
		{ get { return config; } }

		protected override string Subtitle { get { return "RDPGuard Manager - Notification Settings"; } }
		protected override string NavigationUrl { get { return AppResources.Labels.ConfigurationPage; } }

		private void LoadSettings()
		{
			// Limit the maximum height to the working area height (prevent the window being cut off if its contents is too tall).
			Rect wa = SystemParameters.WorkArea;
			MaxHeight = wa.Height;

			// Load configuration into GUI elements.
			enabledCheckBox.IsChecked = config. Enabled;
			// Inbound selects the second mode; any other value selects the first mode.
			bool saIfNeeded = config.Value==Direction.Inbound;
			firstModeRadio.IsChecked = !saIfNeeded;
			secondModeRadio.IsChecked =  saIfNeeded;
			lockoutCheckBox.IsChecked  = config.Enabled2;
			keyFilePathBox.Text = config.Label;
			restrictAddressCheckBox.IsChecked  = config.Verify;
			// Only the first host is shown and edited; Save writes back a single-entry array.
			allowedAddressBox.Text = config.Hosts[0];
			// Must run after every control is loaded, since it validates against the control
			// values.
			UpdateControls();
		}

		private void AttachEvents()
		{
			Loaded += OnLoaded;
			contentGrid.SizeChanged += OnContentSizeChanged;
			saveButton.Click  += OnSaveClick;			// OK
			enabledCheckBox.Checked   += OnEnabledChecked;
			enabledCheckBox.Unchecked += OnEnabledUnchecked;
			firstModeRadio.Checked += OnFirstModeChecked;
			secondModeRadio.Checked += OnSecondModeChecked;
			lockoutCheckBox.Checked   += OnLockoutChecked;
			lockoutCheckBox.Unchecked += OnLockoutUnchecked;
			restrictAddressCheckBox.Checked   += OnRestrictAddressChecked;
			restrictAddressCheckBox.Unchecked += OnRestrictAddressUnchecked;
			keyFilePathBox.TextChanged += OnKeyFilePathChanged;
			allowedAddressBox.TextChanged += OnAllowedAddressChanged;
			keyFileBrowseButton.Click += OnKeyFileBrowseClick;
			allowedAddressBrowseButton.Click += OnAllowedAddressBrowseClick;
		}

		// Update minimum height to accommodate all visible elements. Called when error display is toggled.
		// Minimum height setting is needed to prevent OK and cancel buttons scrolling out of visible area.
		private void UpdateMinimumHeight()
		{
			// Reset minimum height and recompute it from scratch.
			MinHeight = 0;

			// Setting of invisible window height is deferred until its content can be sized to fit the screen. Do not attempt to set height here, or it gets overridden later.
			if (!IsLoaded)
				SizeToContent = SizeToContent.Height;

			// Update window height only after it is visible, or it interferes with invisible window height update from the preceding paragraph.
			if (IsLoaded)
				Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(FitContent));
		}
		
		private void UpdateControls()
		{
			bool saEvents = enabledCheckBox.IsChecked.GetValueOrDefault();
			bool restrict = restrictAddressCheckBox.IsChecked.GetValueOrDefault();
			mainPanel.IsEnabled = saEvents;
			secondModePanel.IsEnabled = saEvents && secondModeRadio.IsChecked.GetValueOrDefault();
			alternatePanel.IsEnabled =  restrict;
			// The lockout panel is enabled only while the lockout box is unchecked, and the
			// address panel only while restrict is unchecked.
			lockoutPanel.IsEnabled = !lockoutCheckBox.IsChecked.GetValueOrDefault();
			restrictAddressPanel.IsEnabled = !restrict;
			string errMsg = Validate();
			string oldMsg = validationMessage.Text;
			string newMsg = errMsg;
			// Null and empty both mean no error, so switching between them does not count as a
			// change.
			if( newMsg == null ) newMsg = string.Empty;		// UI-wise, there is no difference
			bool msgDiff = oldMsg!=newMsg;
			// The raw message is assigned so the visibility and the OK state below test the same
			// value.
			validationMessage.Text = errMsg;
			validationMessage.Visibility = string.IsNullOrEmpty(errMsg) ? Visibility.Collapsed : Visibility.Visible;
			saveButton.IsEnabled = string.IsNullOrEmpty(errMsg);
			// Height is recomputed only when the message text changes, since showing or hiding it
			// changes the content height.
			if( msgDiff )
				UpdateMinimumHeight();
		}

		/// <summary>
		/// Returns a localized error text, or null when the inputs are acceptable. With the feature
		/// off or the first mode chosen, no other field is checked.
		/// </summary>
		private string Validate()
		{
			if( !enabledCheckBox.IsChecked.GetValueOrDefault() )
				return null;	// disregard further conditions
			if( !secondModeRadio.IsChecked.GetValueOrDefault() )
				return null;	// disregard further conditions
			
			// The key file path is required only when restrict is checked and lockout is not.
			if( restrictAddressCheckBox.IsChecked.GetValueOrDefault() && !lockoutCheckBox.IsChecked.GetValueOrDefault() )
			{
				if( string.IsNullOrEmpty(keyFilePathBox.Text) )
					return Strings.Localize("error_email_smtp");
			}
			// With restrict unchecked the allowed address must be non-empty. Whitespace-only text
			// passes here and is trimmed to empty on save.
			if( !restrictAddressCheckBox.IsChecked.GetValueOrDefault() && string.IsNullOrEmpty(allowedAddressBox.Text) )
				return Strings.Localize("error_email_to");

			return null;
		}

		private void BrowseForFile( bool facility )
		{
			// True browses for the key file, false for the allowed address; each uses its own
			// title and filter text.
			string reqText = facility ? "dialog_file_req" : "dialog_file";
			string filText = facility ? "dialog_file_fil_req" : "dialog_file_fil";
			TextBox tb = facility ? keyFilePathBox : allowedAddressBox;

			// Default to the common application data directory, if it exists.
			var appdata = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "rdpguard");

			var fd = new Microsoft.Win32.OpenFileDialog()
			{
				Title			= Strings.Localize(reqText),			 // title
				Filter			= Strings.Localize(filText),
				InitialDirectory = System.IO.Directory.Exists(appdata) ? appdata : string.Empty,
				FileName		= tb.Text.Trim(),						 // current file
				CheckFileExists	= true,									 // file must exist
			};

			// Ask for filename.
			if( fd.ShowDialog().GetValueOrDefault() )
				tb.Text = fd.FileName;
		}
		
		/// <summary>
		/// Validates again before writing, so a save can never store inputs that fail Validate.
		/// </summary>
		private void Save()
		{
			// Check error message visibility.
			if( !string.IsNullOrEmpty(Validate()) )
				return;

			// Update configuration according to GUI elements.
			config.Enabled = enabledCheckBox.IsChecked.GetValueOrDefault();
			// Always reset to Any, whatever value the copy held before.
			config.PortStrategy = PortSelection.Any;
			config.Value = secondModeRadio.IsChecked.GetValueOrDefault() ? Direction.Inbound : Direction.Outbound;
			config.Enabled2 = lockoutCheckBox.IsChecked.GetValueOrDefault();
			config.Label = keyFilePathBox.Text.Trim();
			config.Verify = restrictAddressCheckBox.IsChecked.GetValueOrDefault();
			// Replaces the whole host list with one trimmed entry; any further entries in the
			// loaded setting are dropped.
			config.Hosts = new string[]{ allowedAddressBox.Text.Trim() };

			// Close the dialog.
			CloseWithResult( true );
		}

		private void OnLoaded( object sender, RoutedEventArgs e )
		{
			FitToElement( contentGrid );
		}

		private void OnContentSizeChanged( object sender, SizeChangedEventArgs e )
		{
			FitToElement( contentGrid );
		}

		private void OnEnabledChecked( object sender, RoutedEventArgs e )
		{
			UpdateControls();
		}

		private void OnEnabledUnchecked( object sender, RoutedEventArgs e )
		{
			UpdateControls();
		}

		private void OnFirstModeChecked( object sender, RoutedEventArgs e )
		{
			UpdateControls();
		}

		private void OnSecondModeChecked( object sender, RoutedEventArgs e )
		{
			UpdateControls();
		}

		private void OnLockoutChecked( object sender, RoutedEventArgs e )
		{
			UpdateControls();
		}

		private void OnLockoutUnchecked( object sender, RoutedEventArgs e )
		{
			UpdateControls();
		}

		private void OnRestrictAddressChecked( object sender, RoutedEventArgs e )
		{
			UpdateControls();
		}

		private void OnRestrictAddressUnchecked( object sender, RoutedEventArgs e )
		{
			UpdateControls();
		}

		private void OnKeyFilePathChanged( object sender, TextChangedEventArgs e )
		{
			UpdateControls();
		}

		private void OnAllowedAddressChanged( object sender, TextChangedEventArgs e )
		{
			UpdateControls();
		}

		private void OnKeyFileBrowseClick( object sender, RoutedEventArgs e )
		{
			BrowseForFile( true );
		}

		private void OnAllowedAddressBrowseClick( object sender, RoutedEventArgs e )
		{
			BrowseForFile( false );
		}

		private void OnSaveClick( object sender, RoutedEventArgs e )
		{
			Save();
		}

		private void FitContent()
		{
			FitToElement( contentGrid );
		}
	}
}
