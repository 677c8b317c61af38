/*
 * Wires the window's Loaded event, the root grid's size changes and each input control's events to
 * handlers in the other part of this class. The constructor calls this after LoadValues, so
 * filling in the initial values raises none of these handlers; the check box and text handlers all
 * end in UpdateControls.
 */
namespace Configuration
{
  /// <summary>
  /// Logique d'interaction pour GeneralSettingsWindow.xaml
  /// </summary>
  internal sealed partial class GeneralSettingsWindow : BaseDialog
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
      secondaryCheck.Checked += new System.Windows.RoutedEventHandler(OnSecondaryChecked);
      secondaryCheck.Unchecked += new System.Windows.RoutedEventHandler(OnSecondaryUnchecked);
      pathBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(OnPathTextChanged);
      // A folder picked here is written to pathBox.Text, which raises TextChanged and so also
      // refreshes the save button.
      browseButton.Click += new System.Windows.RoutedEventHandler(OnBrowseClick);
      editListLink.Click += new System.Windows.RoutedEventHandler(OnEditListClick);
      saveButton.Click += new System.Windows.RoutedEventHandler(OnSaveClick);
    }
  }
}
