/*
 * Dialog that edits a TransportSetting: an enable switch, an automatic or manual mode with its own
 * address editor, and a port list typed as text. The constructor loads the values and then
 * attaches handlers. UpdateControls keeps the links and the save button in step with the mode and
 * with whether Target is complete. Save writes the enable flag, mode and parsed ports back and
 * closes with a true result.
 */
namespace Configuration
{
  /// <summary>
  /// Logique d'interaction pour ServiceSettingsWindow.xaml
  /// </summary>
  internal sealed partial class ServiceSettingsWindow : BaseDialog
  {
    private readonly TransportSetting _directories;

    protected override string Subtitle => StringDecoder.Decode(19837);

    protected override string NavigationUrl => AppResources.Labels.ServiceSettingsPage;

    public TransportSetting Config => _directories;

    public ServiceSettingsWindow(TransportSetting options)
    {
      InitializeComponent();
      // As in the general settings dialog, edits go to the object ProbeBase.Create builds from the
      // serialized options, and Config exposes that object again.
      _directories = (TransportSetting)ProbeBase.Create(typeof(TransportSetting), options.Serialize());
      LoadValues();
      AttachEventHandlers();
    }

    private void LoadValues()
    {
      // Limit size to work area, as user can easily move window using attached title bar
      System.Windows.Rect workArea = System.Windows.SystemParameters.WorkArea;
      MaxHeight = workArea.Height;

      enableCheck.IsChecked = new bool?(_directories.Enabled);
      autoRadio.IsChecked = new bool?(ProbeMode.Auto == _directories.Mode);

      bool? nullable = autoRadio.IsChecked;
      // manualRadio is set to the inverse of autoRadio, so exactly one mode starts selected.
      bool flag = !nullable.GetValueOrDefault();

      manualRadio.IsChecked = new bool?(flag);
      // The ports are shown as text through ShortArrayCodec.Format and parsed back in Save.
      hostBox.Text = ShortArrayCodec.Format(_directories.Ports);
      UpdateControls();
    }

    private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
      FitToElement(rootGrid);
    }

    private void OnRootSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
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

    private void OnAutoChecked(object sender, System.Windows.RoutedEventArgs e)
    {
      UpdateControls();
    }

    private void OnManualChecked(object sender, System.Windows.RoutedEventArgs e)
    {
      UpdateControls();
    }

    private void OnProfileLinkClick(object sender, System.Windows.RoutedEventArgs e)
    {
      EditAddresses(true);
    }

    private void OnManualLinkClick(object sender, System.Windows.RoutedEventArgs e)
    {
      EditAddresses(false);
    }

    private void OnSaveClick(object sender, System.Windows.RoutedEventArgs e)
    {
      Save();
    }

    private void UpdateControls()
    {
      bool valueOrDefault = enableCheck.IsChecked.GetValueOrDefault();
      bool auto = autoRadio.IsChecked.GetValueOrDefault();
      bool manual = manualRadio.IsChecked.GetValueOrDefault();

      modePanel.IsEnabled = valueOrDefault;
      profileLink.IsEnabled = valueOrDefault & auto;
      manualLink.IsEnabled = valueOrDefault & manual;
      // | binds tighter than ||, so this reads (!enabled | manual) || (auto && complete). Example:
      // enabled, auto selected and Target incomplete gives false || false, so save stays disabled
      // until the address dialog completes Target.
      saveButton.IsEnabled = !valueOrDefault | manual || (auto && !_directories.Target.IsIncomplete);
    }

    private void EditAddresses(bool automatic)
    {
      // The address dialog receives the working object itself; UpdateControls runs whatever the
      // dialog result, so the save button reflects Target as it is now.
      new AddressListDialog(_directories, automatic).ShowDialog();
      UpdateControls();
    }

    private void Save()
    {
      bool valueOrDefault = enableCheck.IsChecked.GetValueOrDefault();
      bool flag = autoRadio.IsChecked.GetValueOrDefault();

      // Repeats the save-button rule; unlike the general dialog, it returns without moving focus.
      if ((valueOrDefault & flag) && _directories.Target.IsIncomplete)
      {
        return;
      }

      _directories.Enabled = valueOrDefault;
      _directories.Mode = flag ? ProbeMode.Auto : ProbeMode.Manual;
      // DefaultPorts is passed to Parse along with the text, and the ports are written whichever
      // mode is chosen.
      _directories.Ports = ShortArrayCodec.Parse(hostBox.Text, _directories.DefaultPorts);
      this.CloseWithResult(true);
    }
  }
}
