namespace Configuration {
    using System;
    using System.Windows.Threading;
    
    
    internal sealed partial class CodeEntryWindow : BaseDialog {
        
        private readonly AppSettings settings;
        
        private DispatcherTimer pendingTimer;
        
        private AppSettings session;

        public AppSettings Session {
            get {
                return this.session;
            }

            private set {
                this.session = value;
            }
        }

        protected override string Subtitle {
            get {
                return StringDecoder.dna(24032);
            }
        }

        public CodeEntryWindow(AppSettings settings) {
            this.InitializeComponent();
            this.settings = settings;
            this.FitToWorkArea();
            this.AttachHandlers();
        }

        private void FitToWorkArea()
        {
            System.Windows.Rect B = System.Windows.SystemParameters.WorkArea;
            this.MaxHeight = B.Height;
            this.MinHeight = System.Math.Min(this.MinHeight, this.MaxHeight);
            this.UpdateSubmitState();
        }

        private void AttachHandlers() {
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
            this.CodeBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnCodeBoxTextChanged);
            this.PasteLink.Click += new System.Windows.RoutedEventHandler(this.OnPasteLinkClick);
            this.CopyLink.Click += new System.Windows.RoutedEventHandler(this.OnCopyLinkClick);
            this.FocusBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnFocusBoxTextChanged);
            this.Closed += new System.EventHandler(this.OnClosed);
            this.SubmitButton.Click += new System.Windows.RoutedEventHandler(this.OnSubmitButtonClick);
            this.HelpLink.Click += new System.Windows.RoutedEventHandler(this.OnHelpLinkClick);
        }

        private void ProcessFocusText() {
            Invoker.dna(7737937, null, this, null);
        }

        private void CopyOutput() {
            if (!(System.String.IsNullOrEmpty(this.OutputBox.Text))) {
                try {
                    System.Windows.Clipboard.SetText(this.OutputBox.Text);
                    this.OutputBox.SelectAll();
                } catch (System.Exception) {
                    this.ShowError(StringDecoder.dna(23969));
                }
            }
        }

        private void PasteCode() {
            try {
                this.CodeBox.Text = System.Windows.Clipboard.GetText();
            } catch (System.Exception) {
                this.ShowError(StringDecoder.dna(23900));
            }
        }

        private void Submit() {
            Invoker.dna(7733891, System.Reflection.MethodBase.GetMethodFromHandle(System.Reflection.MethodBase.GetCurrentMethod().MethodHandle, this.GetType().TypeHandle), this, null);
        }

        private void OnGreeting(System.Object sender, RequestArgs args) {
            DispatcherTimer timer = this.pendingTimer;
            this.RunOnUiThread(new System.Action(() => {
                    if (this.IsLoaded && timer != null && timer == this.pendingTimer) {
                        this.StopWaiting();
                        this.Session = args.sn;
                        this.CloseWithResult(true);
                    }
                }));
        }

        private void ShowError(System.String message) {
            this.ErrorText.Text = rdpguard_ui.Strings.Localize(message);
            this.ErrorText.Visibility = System.Windows.Visibility.Visible;
        }

        private void UpdateSubmitState() {
            this.SubmitButton.IsEnabled = this.pendingTimer == null && !(System.String.IsNullOrWhiteSpace(this.CodeBox.Text));
        }

        private void StopWaiting() {
            DispatcherTimer timer = this.pendingTimer;
            if (timer != null) {
                timer.Stop();
            }
            this.pendingTimer = null;
            this.ContentGrid.IsEnabled = true;
            MessageHub.Greeting -= new System.EventHandler<RequestArgs>(this.OnGreeting);
            this.UpdateSubmitState();
        }

        private void OnLoaded(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.FocusBox.Focus();
        }

        private void OnClosed(System.Object sender, System.EventArgs e) {
            this.StopWaiting();
        }

        private void OnFocusBoxTextChanged(System.Object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.ProcessFocusText();
        }

        private void OnCodeBoxTextChanged(System.Object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.UpdateSubmitState();
        }

        private void OnCopyLinkClick(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.CopyOutput();
        }

        private void OnPasteLinkClick(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.PasteCode();
        }

        private void OnHelpLinkClick(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.OpenLink(AppResources.sx);
        }

        private void OnSubmitButtonClick(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.Submit();
        }

        private void OnTimeout(System.Object sender, System.EventArgs e) {
            this.StopWaiting();
            this.ShowError(StringDecoder.dna(23625));
        }
    }
}
