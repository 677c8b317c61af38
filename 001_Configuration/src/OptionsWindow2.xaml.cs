/*
 * Edits a PortList through a dialog with an enable switch and three checkboxes, each tied to a
 * fixed port id. The constructor builds the working view from the serialized options, loads the
 * controls from it, then wires the handlers. ControlEnabled re-evaluates which controls are usable
 * after every check change. Save writes the checks back into the view only when the combination is
 * valid, then closes with a true result. Callers read the outcome through Options.
 */
namespace Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for OptionsWindow2.xaml
    /// </summary>
    internal sealed partial class OptionsWindow2 : BaseDialog
    {
        private const int SearchId = 18456;
        private const int ReviewId = 17832;
        private const int ExportId = 17836;

        public OptionsWindow2(PortList options)
        {
            InitializeComponent();

            // The view is built by ProbeBase.Create from options.Serialize(), and Options returns
            // this view, not the argument passed in.
            this.view = (PortList)ProbeBase.Create(typeof(PortList), options.Serialize());
            this.InitControls();
            this.InitHandlers();
        }

        public PortList Options { get { return view; } }

        protected override string Subtitle => "";

        protected override string NavigationUrl => AppResources.Labels.kt;

        private readonly PortList view;

        private void InitControls()
        {
            // Capping MaxHeight at the work area keeps the window within the usable screen height.
            var rect = SystemParameters.WorkArea;
            this.MaxHeight = rect.Height;

            this.EnableCheck.IsChecked = view.Enabled;
            SearchCheck.IsChecked = view.Ports2.Contains(SearchId);
            ReviewCheck.IsChecked = view.Ports2.Contains(ReviewId);
            ExportCheck.IsChecked = view.Ports2.Contains(ExportId);

            // Called once with no sender so the initial enabled states match the loaded checks
            // before any event fires.
            ControlEnabled();
        }

        private void InitHandlers()
        {
            Loaded += (s, e) => this.FitToElement(this.RootGrid);
            RootGrid.SizeChanged += (s, e) => this.FitToElement(this.RootGrid);

            // All eight Checked/Unchecked events share ControlEnabled, so toggling any box
            // refreshes the panel, the link and the save button.
            EnableCheck.Checked += ControlEnabled;
            EnableCheck.Unchecked += ControlEnabled;
            SearchCheck.Checked += ControlEnabled;
            SearchCheck.Unchecked += ControlEnabled;
            ReviewCheck.Checked += ControlEnabled;
            ReviewCheck.Unchecked += ControlEnabled;
            ExportCheck.Checked += ControlEnabled;
            ExportCheck.Unchecked += ControlEnabled;

            EditUrlsLink.Click += (s, e) =>
            {
                var dialog = new UrlListDialog(this.view.Protocols);
                // The URL list is replaced only when the dialog returns true; a null result counts
                // as cancel.
                if (dialog.ShowDialog().GetValueOrDefault(false))
                {
                    this.view.Protocols = dialog.SelectedUrls;
                }
            };

            SaveButton.Click += (s, e) => Save();
        }

        private void ControlEnabled(object sender = null, RoutedEventArgs e = null)
        {
            var enabled = this.EnableCheck.IsChecked.GetValueOrDefault();
            var search = this.SearchCheck.IsChecked.GetValueOrDefault();

            this.FiltersPanel.IsEnabled = enabled;
            this.EditUrlsLink.IsEnabled = enabled & search;

            // The operators bind as (!enabled | search) || review || export. Saving is therefore
            // allowed when filtering is off or at least one box is checked, and enabled with
            // nothing checked gives false.
            this.SaveButton.IsEnabled =
                !enabled | search ||
                this.ReviewCheck.IsChecked.GetValueOrDefault() ||
                this.ExportCheck.IsChecked.GetValueOrDefault();
        }

        private void Save()
        {
            var list = new List<int>();
            if (this.SearchCheck.IsChecked.GetValueOrDefault())
            {
                list.Add(SearchId);
            }
            if (ReviewCheck.IsChecked.GetValueOrDefault())
            {
                list.Add(ReviewId);
            }
            if (ExportCheck.IsChecked.GetValueOrDefault())
            {
                list.Add(ExportId);
            }
            var enabled = this.EnableCheck.IsChecked.GetValueOrDefault();
            // Mirrors the save-button rule: enabled with no ids selected returns without closing
            // or changing the view. When disabled, the checked ids are still stored in Ports2.
            if (enabled & list.Count == 0)
            {
                return;
            }
            this.view.Enabled = enabled;
            this.view.Ports2 = list.ToArray();
            this.CloseWithResult(true);
        }
    }
}
