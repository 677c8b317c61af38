/*
 * Lets the user edit a NameSetting rebuilt by ProbeBase.Create from the passed setting's
 * serialized form, exposed afterwards through Options. The checkbox mirrors Enabled and gates the
 * edit-list link. The link edits Value through a TextInputWindow, writing it at once, while Apply
 * writes Enabled and closes with a true result.
 */
using System.Windows;
using rdpguard_ui;
using Microsoft.Win32;

namespace Configuration
{
	internal sealed partial class ListOptionsWindow : BaseDialog
	{
		private readonly NameSetting options;
		
		public ListOptionsWindow( NameSetting setting )
		{
			this.InitializeComponent();

			options = (NameSetting)ProbeBase.Create( typeof(NameSetting), setting.Serialize() );
			LoadSettings();
			AttachEvents();
		}
		public NameSetting Options
		{ get { return options; } }

		protected override string Subtitle { get { return "RDPGuard Manager - Log Settings"; } }
		protected override string NavigationUrl { get { return AppResources.Labels.ListOptionsPage; } }

		private void LoadSettings()
		{
			// Limit the maximum height to the working area height (prevent the window being cut off if its contents is too tall).
			Rect wa = SystemParameters.WorkArea;
			MaxHeight = wa.Height;

			// Load configuration into GUI elements.
			enabledCheckBox.IsChecked = options. Enabled;
			// Event handlers are attached only after this, so setting IsChecked above fires none
			// of them, and this call syncs the link's state by hand.
			UpdateControls();
		}

		private void AttachEvents()
		{
			Loaded += OnLoaded;
			contentGrid.SizeChanged += OnContentSizeChanged;
			applyButton.Click  += OnApplyClick;			// OK
			enabledCheckBox.Checked   += OnEnabledChecked;
			enabledCheckBox.Unchecked += OnEnabledUnchecked;
			editListLink.Click += OnEditListClick;
		}

		private void UpdateControls()
		{
			// An indeterminate (null) checkbox counts as unchecked and disables the link.
			editListLink.IsEnabled = enabledCheckBox.IsChecked.GetValueOrDefault();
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

		private void OnEditListClick( object sender, RoutedEventArgs e )
		{
			var dialog = new TextInputWindow( options.Value );
			// Value changes only when the text dialog returns true, and it is written straight
			// away, before Apply is clicked.
			if( dialog.ShowDialog().GetValueOrDefault() )
				options.Value = dialog.Value;
		}

		private void OnApplyClick( object sender, RoutedEventArgs e )
		{
			// Value was already stored by the edit-list dialog, so only Enabled is copied here.
			options.Enabled = enabledCheckBox.IsChecked.GetValueOrDefault();
			CloseWithResult( true );
		}
	}
}
