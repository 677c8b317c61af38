/*
 * Shows an error dialog whose constructor builds the controls, puts the given message and a fixed
 * detail text into them, then wires three links that each pass a link to OpenLink.
 */
namespace Configuration;

internal sealed partial class ErrorPage : BaseDialog {

  public ErrorPage(string message) : base() {
    // Must run first, because SetTexts and BindLinkEvents use the controls it creates.
    InitializeComponent();
    this.SetTexts (message);
    // Runs once per instance; calling it again would attach duplicate handlers.
    this.BindLinkEvents ();
  }

  protected override string Subtitle {
    get {
      return StringDecoder.dna(21934);
    }
  }
  private void SetTexts(string message) {
    this.MessageText.Text = message;
    this.DetailText.Text = StringDecoder.dna(21920);
  }
  private void BindLinkEvents() {
    this.HomeLink.Click += new System.Windows.RoutedEventHandler(this.OnHomeLinkClick);
    this.RetryLink.Click += new System.Windows.RoutedEventHandler(this.OnRetryLinkClick);
    this.HelpLink.Click += new System.Windows.RoutedEventHandler(this.OnHelpLinkClick);
  }

  private void OnHomeLinkClick(object sender, System.Windows.RoutedEventArgs e) {
    OpenLink (AppResources.sy);
  }

  private void OnRetryLinkClick(object sender, System.Windows.RoutedEventArgs e) {
    // Unlike the other two links, this one is built at click time through LinkBuilder.
    OpenLink (AppResources.LinkBuilder.td (StringDecoder.dna(32376)));
  }

  private void OnHelpLinkClick(object sender, System.Windows.RoutedEventArgs e) {
    OpenLink (AppResources.sx);
  }
}
