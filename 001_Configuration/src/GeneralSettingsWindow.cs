/*
 * Dialog that edits a ToggleFlags: an enable switch, a second switch, one folder path and two
 * values edited in EditDialog. The constructor loads the values into the controls and then
 * attaches handlers. Each toggle or text change runs UpdateControls, which grays out panels and
 * enables save only when the input is complete. Save checks the input again, writes the controls
 * back into the working object and closes with a true result; callers read the edited values
 * through Config.
 */
namespace Configuration
{
  /// <summary>
  /// Logique d'interaction pour GeneralSettingsWindow.xaml
  /// </summary>
  internal sealed partial class GeneralSettingsWindow : BaseDialog
  {
    private readonly ToggleFlags _iis;

    protected override string Subtitle => StringDecoder.Decode(20147);

    protected override string NavigationUrl => AppResources.Labels.GeneralSettingsPage;

    public ToggleFlags Config => _iis;

    public GeneralSettingsWindow(ToggleFlags options)
    {
      InitializeComponent();
      // The dialog edits the object that ProbeBase.Create returns from the serialized options, not
      // options itself; Config exposes that same object.
      _iis = (ToggleFlags)ProbeBase.Create(typeof(ToggleFlags), options.Serialize());
      LoadValues();
      AttachEventHandlers();
    }

    private void LoadValues()
    {
      // Limit size to work area, as user can easily move window using attached title bar
      System.Windows.Rect workArea = System.Windows.SystemParameters.WorkArea;
      MaxHeight = workArea.Height;

      enableCheck.IsChecked = new bool?(_iis.Enabled);
      secondaryCheck.IsChecked = new bool?(_iis.Verify);
      // Only the first host is shown, and Save later replaces Hosts with a single-element array.
      pathBox.Text = this._iis.Hosts[0];
      UpdateControls();
    }

    private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
      FitToElement(rootGrid);
    }

    private void OnRootSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
      // Refitting on every size change of the root grid, not only on load, keeps the window fitted
      // when its content's size changes later.
      FitToElement(rootGrid);
    }

    private void OnEnableChecked(object sender, System.Windows.RoutedEventArgs e)
    {
      UpdateControls();
    }

    private void OnEnableUnchecked(object sender, System.Windows.RoutedEventArgs e)
    {
      UpdateControls();
    }

    private void OnSecondaryChecked(object sender, System.Windows.RoutedEventArgs e)
    {
      UpdateControls();
    }

    private void OnSecondaryUnchecked(object sender, System.Windows.RoutedEventArgs e)
    {
      UpdateControls();
    }

    private void OnPathTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      UpdateControls();
    }

    /// <summary>
    /// Show folder browser dialog.
    /// </summary>
    private void OnBrowseClick(object sender, System.Windows.RoutedEventArgs e)
    {
      BrowseFolder();
    }

    private void OnEditListClick(object sender, System.Windows.RoutedEventArgs e)
    {
      EditDialog dialog = new EditDialog(_iis.Verbose, _iis.Quiet, AppResources.Labels.ListEditorTitle);

      // ShowDialog returns null or false on cancel; GetValueOrDefault treats both as false, which
      // leaves Verbose and Quiet unchanged.
      if (!dialog.ShowDialog().GetValueOrDefault())
      {
        return;
      }

      // On OK the values go into the working object at once, apart from and before any Save.
      _iis.Verbose = dialog.Verbose;
      _iis.Quiet = dialog.Quiet;
    }

    private void OnSaveClick(object sender, System.Windows.RoutedEventArgs e)
    {
      Save();
    }

    /// <summary>
    /// Grays out dependent fields and the save button according to the current choices.
    /// </summary>
    private void UpdateControls()
    {
      bool? nullable = enableCheck.IsChecked;
      bool flag = nullable.GetValueOrDefault();
      nullable = secondaryCheck.IsChecked;
      bool secondary = nullable.GetValueOrDefault();
      folderPanel.IsEnabled = flag;
      // The options panel is usable only when the feature is enabled and the second box is clear.
      optionsPanel.IsEnabled = flag && !secondary;
      editListLink.IsEnabled = flag;
      // Example: enabled, second box clear and a path of "  " gives false || false || false, so
      // save is grayed out; checking the second box or disabling the feature makes it available
      // again.
      saveButton.IsEnabled = !flag || secondary || !string.IsNullOrWhiteSpace(pathBox.Text);
    }

    private void BrowseFolder()
    {
      string text = StringDecoder.Decode(20038);
      string text2 = pathBox.Text.Trim();

      // With an empty box the browser starts at a fixed folder, but only if that folder exists;
      // otherwise SelectedPath stays empty.
      if (string.IsNullOrEmpty(text2))
      {
        if (System.IO.Directory.Exists(text))
        {
          text2 = text;
        }
      }

      System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
      {
        Description = rdpguard_ui.Strings.Localize(StringDecoder.Decode(20012)),
        SelectedPath = text2,
        ShowNewFolderButton = false
      };

      try
      {
        if (System.Windows.Forms.DialogResult.OK == folderBrowserDialog.ShowDialog())
        {
          this.pathBox.Text = folderBrowserDialog.SelectedPath;
        }
      }
      finally
      {
        // The finally block disposes the WinForms dialog even if ShowDialog throws.
        if (folderBrowserDialog != null)
        {
          folderBrowserDialog.Dispose();
        }
      }
    }

    private void Save()
    {
      bool valueOrDefault = enableCheck.IsChecked.GetValueOrDefault();
      bool value2 = secondaryCheck.IsChecked.GetValueOrDefault();
      string value3 = pathBox.Text.Trim();

      // Same rule as UpdateControls, checked again on the trimmed text; on failure the path box
      // gets focus and the dialog stays open.
      if (valueOrDefault && !value2 && string.IsNullOrEmpty(value3))
      {
        pathBox.Focus();
        return;
      }

      _iis.Enabled = valueOrDefault;
      _iis.Verify = value2;
      // The trimmed path is stored even when the feature is disabled or the second box is checked.
      _iis.Hosts = new string[]
      {
        value3
      };
      CloseWithResult(true);
    }
  }
}
