/*
 * Two dialogs built on BaseDialog: one shows seven on/off options taken from a FeatureFlags value,
 * and the other shows a given text with a link and a close button. Each constructor builds the
 * XAML controls, then fills them from its argument, then attaches handlers. CurrentSettings builds
 * a new FeatureFlags from the checkboxes on every read.
 */
using System.Windows;
using System.Windows.Controls;

namespace Configuration {
    #region --- CLASS   SETTINGS ---

    internal sealed partial class OptionsWindow : BaseDialog {

        //-------------------------------------------
        public OptionsWindow(FeatureFlags settings) {
            // InitializeComponent must come first, because the named controls such as OptionBox1
            // and LayoutGrid are assigned by it and would still be null in PageInit.
            InitializeComponent();
            PageInit(settings);
            PageInitEvents();
        }


        //-----------------
        protected override string Subtitle { get { return  Lng.PgCaptionSettingsWhitelist; } }


        //----------------------------
        protected override string NavigationUrl {
            get {
                return  AppResources.Labels.OptionsHelpUrl;
            }
        }


        //--------------------------------
        public FeatureFlags CurrentSettings {
            get {
                // GetValueOrDefault turns an indeterminate (null) checkbox into false, so that box
                // reads back as a cleared flag.
                return  new FeatureFlags {
                    FlagA = OptionBox1.IsChecked.GetValueOrDefault(),
                    FlagB = OptionBox2.IsChecked.GetValueOrDefault(),
                    FlagC = OptionBox3.IsChecked.GetValueOrDefault(),
                    FlagD = OptionBox4.IsChecked.GetValueOrDefault(),
                    FlagE = OptionBox5.IsChecked.GetValueOrDefault(),
                    FlagF = OptionBox6.IsChecked.GetValueOrDefault(),
                    FlagG = OptionBox7.IsChecked.GetValueOrDefault(),
                };
            }
        }


        //-----------------------------------------------------------
        void PageInit(FeatureFlags settings) {
            // Caps the height at the desktop work area, which leaves out the taskbar, so the
            // window cannot grow past the usable screen.
            var ws = SystemParameters.WorkArea;
            MaxHeight = ws.Height;

            OptionBox1.IsChecked = settings.FlagA;
            OptionBox2.IsChecked = settings.FlagB;
            OptionBox3.IsChecked = settings.FlagC;
            OptionBox4.IsChecked = settings.FlagD;
            OptionBox5.IsChecked = settings.FlagE;
            OptionBox6.IsChecked = settings.FlagF;
            OptionBox7.IsChecked = settings.FlagG;
        }


        //--------------------
        void PageInitEvents() {
            // FitToElement runs with LayoutGrid once the window has loaded and again on every
            // later resize of the grid.
            Loaded += delegate {
                FitToElement(LayoutGrid);
            };

            LayoutGrid.SizeChanged += delegate {
                FitToElement(LayoutGrid);
            };

            // Apply only closes with a true result; the flags stay readable through
            // CurrentSettings.
            ApplyButton.Click += delegate {
                CloseWithResult(true);
            };
        }
    } //CLASS


    internal sealed partial class InputWindow : BaseDialog {

        //----------------------------
        public InputWindow(string text) {
            InitializeComponent();
            PageInit(text);
            PageInitEvents();
        }


        //----------------------------
        protected override string Subtitle {
            get {
                return  Lng.WndTitleWhitelist;
            }
        }


        //-------------
        void PageInit(string text) {
            InputBox.Text = text;
        }


        //--------------------
        void PageInitEvents() {
            SourceLink.Click += delegate {
                OpenLink(AppResources.Links.IpLookupUrl);
            };

            // Closing always reports true, whether or not the text was edited.
            CloseButton.Click += delegate {
                CloseWithResult(true);
            };
        }
    } //CLASS

    #endregion
}
