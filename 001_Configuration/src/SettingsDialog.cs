using System.Windows;
using System.Windows.Controls;

namespace Configuration
{
    /// <summary>
    /// Settings of the protocol that has no own page (SettingsProfile.MonitoringPolicy): the
    /// protection switch. Options is a copy that the caller takes after OK.
    /// </summary>
    internal sealed class SettingsDialog : BaseDialog
    {
        private readonly CheckBox enabledBox = new CheckBox();

        public SettingsDialog(MonitorSetting options)
        {
            Options = (MonitorSetting)ProbeBase.Create(typeof(MonitorSetting), options.Serialize());
            Title = Options.Protocol;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            enabledBox.Content = Options.Protocol;
            enabledBox.IsChecked = Options.Enabled;
            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, e) =>
            {
                Options.Enabled = enabledBox.IsChecked.GetValueOrDefault();
                CloseWithResult(true);
            };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(enabledBox);
            panel.Children.Add(ok);
            Content = panel;
        }

        public MonitorSetting Options { get; }
    }
}
