/*
 * Connects the window's Loaded event, root grid resizing and the service dialog's controls to
 * their handlers in the main part of this class. The constructor runs it after LoadValues, so the
 * initial values set there raise none of them. For the two radio buttons only Checked is handled.
 */
namespace Configuration
{
  /// <summary>
  /// Logique d'interaction pour ServiceSettingsWindow.xaml
  /// </summary>
  internal sealed partial class ServiceSettingsWindow : BaseDialog
  {
    /// <summary>
    /// Initializes event handlers from code to help with code maintenance.
    /// </summary>
    private void AttachEventHandlers()
    {
      Loaded += new System.Windows.RoutedEventHandler(OnLoaded);
      rootGrid.SizeChanged += new System.Windows.SizeChangedEventHandler(OnRootSizeChanged);

      enableCheck.Checked += new System.Windows.RoutedEventHandler(OnEnableChecked);
      enableCheck.Unchecked += new System.Windows.RoutedEventHandler(OnEnableUnchecked);
      autoRadio.Checked += new System.Windows.RoutedEventHandler(OnAutoChecked);
      manualRadio.Checked += new System.Windows.RoutedEventHandler(OnManualChecked);
      profileLink.Click += new System.Windows.RoutedEventHandler(OnProfileLinkClick);
      manualLink.Click += new System.Windows.RoutedEventHandler(OnManualLinkClick);
      saveButton.Click += new System.Windows.RoutedEventHandler(OnSaveClick);
    }
  }
}
