/*
 * Lets the user pick database entries that are not yet installed, closing with a true result once
 * a choice is made. On load, or when the refresh link is clicked, RequestRefresh starts a
 * TimeoutWatcher that sends the current database version through MessageHub. PopulateLists and
 * ShowErrorTextBlock are handed to the watcher as callbacks. PopulateLists fills the grid with
 * manifest entries whose names are not already installed, and the caller reads the selection
 * through Hosts.
 */
using System;
using System.Linq;

using System.Windows;

using rdpguard.lib;

namespace Configuration;

sealed partial class GeoIpStatusWindow : BaseDialog {
    protected override string Subtitle => StringDecoder.Decode (21503);
    private readonly ManifestEntry [] installedEntries;
    private readonly GeoIPDBVersion databaseVersion;
    private readonly TimeoutWatcher<ManifestLoadedArgs> watcher;

    public GeoIpStatusWindow (ManifestEntry [] countryCodes, GeoIPDBVersion updateInfo) {
        InitializeComponent ();

        this.installedEntries = countryCodes;
        this.databaseVersion = updateInfo;

        // Received is subscribed and unsubscribed through these delegates, so the watcher controls
        // when the handler is attached.
        this.watcher = new TimeoutWatcher<ManifestLoadedArgs> (
            this.Dispatcher,
            handler => MessageHub.Received += handler,
            handler => MessageHub.Received -= handler,
            PopulateLists,
            ShowErrorTextBlock,
            null,
            null
        );

        retryButton.IsEnabled = false;
        AttachHandlers ();
    }

    protected override string NavigationUrl => ResourceKeys.Labels.DatabaseUpdate;

    public ManifestEntry [] Hosts => hostGrid.SelectedFiles;

    private void AttachHandlers () {
        this.Loaded += FormLoaded;
        this.Closed += FormClosing;
        this.refreshLink.Click += VisitHyperLink;
        this.hostGrid.SelectionChanged += EnableDisableApplyButton;
        this.hostGrid.FileActivated += AcceptActivatedFile;
        // This button does not retry; it accepts the selection just as activating a file does.
        this.retryButton.Click += ApplyButton;
    }

    void RequestRefresh (
        bool manual = false,
        int timeout = 60
    ) {
        // Ignores a refresh while one is in flight, so only one request is outstanding.
        if (watcher.IsRunning) {
            return;
        }

        progressText.Visibility = Visibility.Hidden;
        hostGrid.IsEnabled = false;
        retryButton.IsEnabled = false;

        // With no hub running, nothing is sent and the error view is shown at once.
        if (! MessageHub.IsRunning) {
            ShowErrorTextBlock (rdpguard_ui.Strings.ResourceText52);
            return;
        }

        statusRun.Text = rdpguard_ui.Strings.Localize (manual ? StringDecoder.Decode (21362) : StringDecoder.Decode (21333));

        resultPanel.Visibility = Visibility.Visible;

        watcher.Start (
            () => MessageHub.SendDatabaseVersion (databaseVersion, manual),
            timeout
        );
    }

    void PopulateLists (ManifestLoadedArgs args) {
        if (! args.Manifest.Success) {
            ShowErrorTextBlock (args.Manifest.Error);
            return;
        }

        // Replaces the grid contents; for example, if A is installed and the manifest lists A and
        // B, only B is shown.
        hostGrid.Files = args.Manifest.Entries.Where (IsNotInstalled).ToArray ();

        hostGrid.IsEnabled = true;
        statusRun.Text = String.Empty;
        resultPanel.Visibility = Visibility.Hidden;
    }

    void ShowErrorTextBlock (String message) {
        statusRun.Text = message;

        resultPanel.Visibility = Visibility.Hidden;
        progressText.Visibility = Visibility.Visible;
        hostGrid.IsEnabled = true;
        // Apply stays disabled unless something is selected.
        retryButton.IsEnabled = this.Hosts.Any ();
    }

    void FormLoaded (
        Object sender,
        RoutedEventArgs e
    ) {
        RequestRefresh (false, 60);
    }

    void FormClosing (
        Object sender,
        System.EventArgs e
    ) {
        watcher.Dispose ();
    }

    void VisitHyperLink (
        Object sender,
        RoutedEventArgs e
    ) {
        RequestRefresh (true, 60);
    }

    void EnableDisableApplyButton (
        Object sender,
        System.EventArgs e
    ) {
        // Disabling the grid during a refresh also keeps Apply off until results arrive.
        retryButton.IsEnabled = hostGrid.IsEnabled && this.Hosts.Any ();
    }

    void AcceptActivatedFile (
        Object sender,
        System.EventArgs e
    ) {
        // Closing with true signals the caller to read Hosts.
        this.CloseWithResult (true);
    }

    void ApplyButton (
        Object sender,
        RoutedEventArgs e
    ) {
        this.CloseWithResult (true);
    }

    Boolean IsNotInstalled (ManifestEntry entry) {
        // Matches by Name only, so any entry sharing a name with an installed one is hidden.
        return ! installedEntries.Any (installed => installed.Name == entry.Name);
    }
}
