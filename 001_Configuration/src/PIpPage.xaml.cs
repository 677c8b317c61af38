/*
 * Presents a dialog that edits a TargetKindSetting, ActionSetting or ProtocolSetting probe and
 * writes the form back into that probe on save. The constructor rebuilds the probe from its
 * serialized form, fills the controls, and only then wires the event handlers. After that,
 * checkbox, radio, text and selection changes run UpdateState, UpdateModeLayout or
 * UpdateSourceTexts, and these re-run Validate to enable Save and show the error text. Save
 * validates again, copies the control values into the probe and closes with a true result, after
 * which callers read the edited probe through Target.
 */
using Microsoft.Win32;
using rdpguard_ui;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Configuration;

/// <summary>
/// Interaction logic for PIpPage.xaml
/// </summary>
internal sealed partial class ConfigurationWindow : BaseDialog
{
    /// <summary>
    /// Working copy edited by the dialog; the reference is fixed in the constructor, while its
    /// properties are replaced by Save and ConfigureOptions.
    /// </summary>
    private readonly ProbeBase probe;

    /// <summary>
    /// Exposes the edited copy, so a caller can read the saved values after the dialog closes with
    /// a true result.
    /// </summary>
    public ProbeBase Target => probe;

    /// <inheritdoc />
    protected override string Subtitle => Protocol + "已到达允许的IP限制。";

    /// <inheritdoc />
    protected override string NavigationUrl => probe switch
    {
        TargetKindSetting => AppResources.Labels.TargetKindPage,
        ProtocolSetting => AppResources.Labels.ProtocolPage,
        _ => AppResources.Labels.ActionPage,
    };

    /// <summary>
    /// Protocol label with its port, used in the title, the texts and Subtitle; the discard case
    /// covers ActionSetting, the only other type the constructor accepts.
    /// </summary>
    private string Protocol => probe switch
    {
        TargetKindSetting => "RDP(3389/tcp)",
        ProtocolSetting => "SMB(445/tcp)",
        _ => "RPC(135/tcp)",
    };

    private string? SelectedName => ItemSelector.SelectedItem as string;

    /// <summary>
    /// Maps the selected display name back to a LogSeverity through the ActionNames lookup for
    /// every probe kind; when nothing is selected, an empty string is looked up.
    /// </summary>
    private LogSeverity SelectedSeverity => ActionNames.Instance[SelectedName ?? string.Empty];

    /// <summary>
    /// Debug, Info, Notice and Warning sources name a single log file, so Browse opens a file picker for
    /// them; every other source is treated as a folder.
    /// </summary>
    private bool IsFileSource
    {
        get
        {
            bool isFile;
            var severity = SelectedSeverity;
            // Severities not listed here, Unknown included, take the folder branch.
            switch (severity)
            {
                case LogSeverity.Info:
                case LogSeverity.Warning:
                case LogSeverity.Debug:
                case LogSeverity.Notice:
                    isFile = true;
                    break;
                default:
                    isFile = false;
                    break;
            }
            return isFile;
        }
    }

    /// <summary>
    /// Suggested log location for the selected severity, used as the picker start and in the hint
    /// text. Debug points at Security.evtx for a ProtocolSetting and otherwise at a file named
    /// after the protocol label. Warning picks a text file name by probe kind, and unmatched
    /// severities yield an empty string.
    /// </summary>
    private string DefaultLocation
    {
        get
        {
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string text = SelectedSeverity switch
            {
                LogSeverity.Debug => $"{documents}\\Output Log\\{(probe is ProtocolSetting ? "Security.evtx" : Protocol)}",
                LogSeverity.Info => $"{documents}\\Output Log\\Security.evtx",
                LogSeverity.Notice => $"{documents}\\Output Log\\System.evtx",
                LogSeverity.Warning => $"{documents}\\{(probe is ActionSetting ? "rdpguard.txt" : $"rdpguard-{(probe is TargetKindSetting ? "rdp.txt" : "rpc.txt")}")}",
                LogSeverity.Verbose => $"{documents}\\Microsoft Security Essentials\\Scans\\History\\Results\\Resource\\",
                LogSeverity.Error => "%ALLUSERSPROFILE%/Malwarebytes/Malwarebytes Anti-Malware/Logs/",
                LogSeverity.Critical => $"{documents}\\ESET\\ESET Security\\Logs",
                LogSeverity.Fatal => $"{documents}\\AVAST Software\\Avast\\Log",
                LogSeverity.Alert => $"{documents}\\Server\\DATA\\LOGS",
                _ => string.Empty,
            };
            return text;
        }
    }

    /// <summary>
    /// Copies the probe into the controls; it reads Hosts[0] and DefaultPorts[0], so both arrays
    /// must hold at least one element, and it throws InvalidOperationException for any other probe
    /// type.
    /// </summary>
    private void LoadValues()
    {
        MaxHeight = SystemParameters.WorkArea.Height;
        PreviewImage.Source = probe switch
        {
            TargetKindSetting => RdpIcon.Source,
            ProtocolSetting => SshIcon.Source,
            _ => FileIcon.Source,
        };
        Title = Strings.FormatString(Strings.Localize("{0} IP 限制设置"), new object[] { Protocol });
        TitleText.Text = Title;
        SubtitleText.Text = Strings.FormatString(Strings.Localize("为 {0} 协议允许的最大 IP 数。"), new object[] { Protocol });
        EnabledCheckBox.Content = Strings.FormatString(Strings.Localize("我现在想要为当前填写的端口启动 RDPGuard 的 IP 限制。"), new object[] { Protocol });
        DescriptionText.Text = Strings.FormatString(Strings.Localize("如果目标 {0} 端口当前处于打开状态，那么此操作将需要一点时间。"), new object[] { Protocol });
        ModeGroup.Header = Strings.FormatString(Strings.Localize("{0} 监视方式"), new object[] { Protocol });
        ListLabel.Text = Strings.FormatString(Strings.Localize("禁用并端口禁止下列端口以强制 IP 限制 (如果端口包含逗号，请使用它们分隔端口)。"), new object[] { Protocol });
        RuleGroup.Header = Strings.FormatString(Strings.Localize("按 {0} 端口过滤"), new object[] { Protocol });
        OptionLabel.Text = Strings.FormatString(Strings.Localize("{0} 端口："), new object[] { Protocol });
        TargetLabel.Text = Strings.FormatString(Strings.Localize("输入一个或多个新端口 (逗号分隔，注意不要包含由 {0} 协议支持的任何端口)。"), new object[] { probe.DefaultPorts[0] });
        EnabledCheckBox.IsChecked = probe.Enabled;
        ModeOneRadio.IsChecked = PortSelection.Primary == probe.PortStrategy;
        // Setting the second radio as the negation of the first keeps the pair consistent from the
        // start.
        ModeTwoRadio.IsChecked = !ModeOneRadio.IsChecked.GetValueOrDefault();
        (string[] array, string text) tuple = probe switch
        {
            TargetKindSetting target => new ValueTuple<string[], string>(TargetNames.Instance.Values, TargetNames.Instance[target.Target3]),
            ProtocolSetting protocol => new ValueTuple<string[], string>(ProtocolNames.Instance.Values, ProtocolNames.Instance[protocol.Protocol2]),
            ActionSetting action => new ValueTuple<string[], string>(ActionNames.Instance.Values, ActionNames.Instance[action.Action]),
            _ => throw new InvalidOperationException(),
        };
        string[] item = tuple.Item1;
        string item2 = tuple.Item2;
        // ItemsSource is set before SelectedItem so the stored name can be found among the listed
        // items.
        ItemSelector.ItemsSource = item;
        ItemSelector.SelectedItem = item2;
        PathTextBox.Text = probe.Hosts[0];
        OptionOneRadio.IsChecked = ProbeMode.First == probe.Mode;
        OptionTwoRadio.IsChecked = !OptionOneRadio.IsChecked.GetValueOrDefault();
        AddressTextBox.Text = ShortArrayCodec.Format(probe.Ports);
        // Both calls run before the window is loaded, so UpdateModeLayout sizes the window to its
        // content instead of queueing a fit.
        UpdateSourceTexts();
        UpdateModeLayout();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationWindow"/> class.
    /// </summary>
    /// <param name="setting">The rule to change.</param>
    public ConfigurationWindow(ProbeBase setting)
    {
        // Only the three supported kinds are accepted; anything else, a null argument included,
        // throws ArgumentException before any control exists.
        if (setting is not TargetKindSetting && setting is not ProtocolSetting && setting is not ActionSetting)
        {
            throw new ArgumentException("请提供有效的规则。");
        }

        // Rebuilds the probe from its own serialized form with the same runtime type, so edits go
        // to this instance rather than to the argument.
        probe = ProbeBase.Create(setting.GetType(), setting.Serialize());
        InitializeComponent();
        // Values are loaded before the handlers are attached, so filling the controls does not
        // fire UpdateState or the layout handlers.
        LoadValues();
        AttachHandlers();
    }

    private void AttachHandlers()
    {
        // Fitting on Loaded and on every root grid size change keeps the window matched to its
        // content after panels are shown or hidden.
        Loaded += delegate
        {
            FitToElement(RootGrid);
        };
        RootGrid.SizeChanged += delegate
        {
            FitToElement(RootGrid);
        };
        EnabledCheckBox.Checked += delegate
        {
            UpdateState();
        };
        EnabledCheckBox.Unchecked += delegate
        {
            UpdateState();
        };
        PathTextBox.TextChanged += delegate
        {
            UpdateState();
        };
        AddressTextBox.TextChanged += delegate
        {
            UpdateState();
        };
        OptionOneRadio.Checked += delegate
        {
            UpdateState();
        };
        OptionTwoRadio.Checked += delegate
        {
            UpdateState();
        };
        // Only Checked is handled, because switching modes checks the other radio, which raises
        // Checked there.
        ModeOneRadio.Checked += delegate
        {
            UpdateModeLayout();
        };
        ModeTwoRadio.Checked += delegate
        {
            UpdateModeLayout();
        };
        // A new source changes both the hint texts and, through Validate, whether a path is
        // required, so both updates run.
        ItemSelector.SelectionChanged += delegate
        {
            UpdateSourceTexts();
            UpdateModeLayout();
        };
        BrowseButton.Click += delegate
        {
            Browse();
        };
        EditFirstLink.Click += delegate
        {
            EditList(first: true);
        };
        EditSecondLink.Click += delegate
        {
            EditList(first: false);
        };
        ConfigureLink.Click += delegate
        {
            ConfigureOptions();
        };
        SaveButton.Click += delegate
        {
            Save();
        };
    }

    /// <summary>
    /// Chooses a label and a hint format by severity; the label is the same in every case, and the
    /// hint takes DefaultLocation as {0} and, for a TargetKindSetting only, an extra RDP logging
    /// note as {1}.
    /// </summary>
    private void UpdateSourceTexts()
    {
        var (label, hint) = SelectedSeverity switch
        {
            LogSeverity.Info => ("搜索条件中的“RDPGuard”不起作用？需要无限制地监视。要保护应用程序日志，请检查下面的选项。", "可以查看和检查 {0} 每一步取得的成功（位于 Security{1})。"),
            LogSeverity.Error => ("搜索条件中的“RDPGuard”不起作用？需要无限制地监视。要保护应用程序日志，请检查下面的选项。", "可以查看和检查 {0} 每一步取得的成功（位于 Malwarebytes{1})。"),
            LogSeverity.Verbose => ("搜索条件中的“RDPGuard”不起作用？需要无限制地监视。要保护应用程序日志，请检查下面的选项。", "可以查看和检查 {0} 每一步取得的成功（位于 Microsoft Security Essentials{1})。"),
            LogSeverity.Warning => ("搜索条件中的“RDPGuard”不起作用？需要无限制地监视。要保护应用程序日志，请检查下面的选项。", probe is ActionSetting ? "可以查看和检查 {0} 每一步取得的成功（位于 操作{1})。" : "可以查看和检查 {0} 每一步取得的成功（位于 终端服务{1})。"),
            LogSeverity.Alert => ("搜索条件中的“RDPGuard”不起作用？需要无限制地监视。要保护应用程序日志，请检查下面的选项。", "可以查看和检查 {0} 每一步取得的成功（位于 Server{1})。"),
            _ => ("搜索条件中的“RDPGuard”不起作用？需要无限制地监视。要保护应用程序日志，请检查下面的选项。", "可以查看和检查 {0} 每一步取得的成功（位于 终端服务{1})。"),
        };
        string suffix = probe is TargetKindSetting ? " 并启用 RDP 服务器设置中的记录选项" : "";

        PathLabel.Text = Strings.Localize(label);
        HintText.Text = Strings.FormatString(Strings.Localize(hint), new object[] { DefaultLocation, suffix });
    }

    private void UpdateModeLayout()
    {
        // Visibility is reset first so the next line can show exactly one of the two panels.
        MinHeight = 0.0;
        ListGroup.Visibility = Visibility.Collapsed;
        ListPanel.Visibility = Visibility.Collapsed;
        bool? isChecked = ModeOneRadio.IsChecked;
        bool modeOne = isChecked.GetValueOrDefault();
        (modeOne ? ListGroup : (UIElement)ListPanel).Visibility = Visibility.Visible;
        NoteText.Visibility = (((modeOne && probe is ActionSetting) ? Visibility.Visible : Visibility.Collapsed));
        UpdateState();
        // Before loading, the window sizes itself to its content; once it is loaded, the fit is
        // queued at Loaded priority so it runs after layout has applied the new visibilities.
        if (!IsLoaded)
        {
            base.SizeToContent = SizeToContent.Height;
        }
        if (IsLoaded)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                FitToElement(RootGrid);
            }));
        }
    }

    private void UpdateState()
    {
        bool enabled = EnabledCheckBox.IsChecked.GetValueOrDefault();
        // The list edit links need the rule enabled, mode two, and their matching option radio.
        bool listEditable = enabled && ModeTwoRadio.IsChecked.GetValueOrDefault();
        ModeGroup.IsEnabled = enabled;
        ListGroup.IsEnabled = enabled;
        ListPanel.IsEnabled = enabled;
        ConfigureLink.IsEnabled = enabled;
        EditFirstLink.IsEnabled = listEditable && OptionOneRadio.IsChecked.GetValueOrDefault();
        EditSecondLink.IsEnabled = listEditable && OptionTwoRadio.IsChecked.GetValueOrDefault();
        // Any non-empty message blocks saving and is shown; null or empty means the form is valid.
        string? text = Validate();
        ErrorText.Text = text;
        ErrorText.Visibility = (((!string.IsNullOrEmpty(text)) ? Visibility.Visible : Visibility.Collapsed));
        SaveButton.IsEnabled = string.IsNullOrEmpty(text);
    }

    /// <summary>
    /// Returns the first error message or null. A disabled rule always passes. Mode one checks the
    /// source and the path, and mode two checks the ports, the target for the first option and the
    /// list for the second.
    /// </summary>
    private string? Validate()
    {
        if (!EnabledCheckBox.IsChecked.GetValueOrDefault())
        {
            return null;
        }
        if (ModeOneRadio.IsChecked.GetValueOrDefault())
        {
            if (LogSeverity.Unknown == SelectedSeverity)
            {
                return Strings.Localize("没有指定要过滤的站点。单击下面的 RDPGuard 图标从网络资产搜索站点。");
            }
            // For an ActionSetting, Warning and Alert sources need no path; in every other case a
            // blank path fails.
            if (!(probe is ActionSetting && SelectedSeverity switch
            {
                LogSeverity.Warning => true,
                LogSeverity.Alert => true,
                _ => false,
            }) && string.IsNullOrWhiteSpace(PathTextBox.Text))
            {
                return Strings.Localize("没有指定要检查的应用程序日志。在保存更改之前，先点击下面记录“保留 RDPGuard 安全日志存档”");
            }
            return null;
        }
        // Blank text skips this check. Otherwise each comma part must trim to a port from 1 to
        // 65535: "80, 443" passes, while "0", "70000" or "80,,443", whose empty part fails
        // TryParse, are rejected.
        if (!string.IsNullOrWhiteSpace(AddressTextBox.Text))
        {
            if (AddressTextBox.Text.Split(',').Any(delegate (string part)
            {
                if (ushort.TryParse(part.Trim(), out var port))
                {
                    return port == 0;
                }
                return true;
            }))
            {
                return Strings.FormatString(Strings.Localize("指定的端口无效。请使用逗号分隔新的端口，但请务必注意不要包含新流量处理程序支持的任何端口“{0}”。"), new object[] { probe.DefaultPorts[0] });
            }
        }
        if (OptionOneRadio.IsChecked.GetValueOrDefault())
        {
            // probe.Target is the probe's own member, not this window's Target property.
            if (probe.Target.IsIncomplete)
            {
                return Strings.Localize("故障切换 IP 是阻止 IP 的起源。终止：未指定 IP。");
            }
        }
        // With the second option, an empty Options list is accepted only when UseDefaults is set.
        if (OptionTwoRadio.IsChecked.GetValueOrDefault() && !probe.UseDefaults && probe.Options.Length == 0)
        {
            return Strings.Localize("目的地“禁止播出”项目阻止了提醒。");
        }
        return null;
    }

    private void Browse()
    {
        // File sources use an open-file dialog that requires an existing file; cancelling leaves
        // the path as it was.
        if (IsFileSource)
        {
            OpenFileDialog open_file_dialog = new()
            {
                Title = PathLabel.Text,
                InitialDirectory = DefaultLocation,
                FileName = PathTextBox.Text.Trim(),
                CheckFileExists = true
            };

            if (open_file_dialog.ShowDialog() == true)
            {
                PathTextBox.Text = open_file_dialog.FileName;
            }
            return;
        }

        // A folder source starts in the typed path, or in DefaultLocation when the box is blank,
        // and takes only the first chosen folder; the window handle makes this window the picker's
        // owner.
        string intialDirectory = PathTextBox.Text.Trim();
        FolderPicker picker = new()
        {
            InitialDirectory = string.IsNullOrEmpty(intialDirectory) ? DefaultLocation : intialDirectory,
            AllowMultiselect = false,
        };
        if (picker.ShowFolderDialog(new WindowInteropHelper(this).Handle) && picker.FileNames.Length != 0)
        {
            PathTextBox.Text = picker.FileNames[0];
        }
    }

    private void EditList(bool first)
    {
        // The list dialog receives the working probe, and the state is re-evaluated afterwards
        // whatever the result, since Validate reads the probe's target and options.
        var dialog = new AddressListDialog(probe, first);
        dialog.ShowDialog();
        UpdateState();
    }

    private void ConfigureOptions()
    {
        // Only an ActionSetting has these options; for other kinds the link does nothing.
        if (probe is not ActionSetting action)
        {
            return;
        }

        var dialog = new OptionsWindow(action.Options2);
        // Accepted options are written into the working copy right away rather than in Save.
        if (dialog.ShowDialog() == true)
        {
            action.Options2 = dialog.CurrentSettings;
        }
    }

    private void Save()
    {
        // Save checks again so that nothing is written while the form is invalid.
        if (!string.IsNullOrEmpty(Validate()))
        {
            return;
        }

        probe.Enabled = EnabledCheckBox.IsChecked == true;
        probe.PortStrategy = ModeOneRadio.IsChecked == true ? PortSelection.Primary : PortSelection.Secondary;
        // Only one host, the trimmed path text, is stored, and it replaces any earlier hosts.
        probe.Hosts = new string[1] { PathTextBox.Text.Trim() };
        probe.Ports = ShortArrayCodec.Parse(AddressTextBox.Text, probe.DefaultPorts);
        probe.Mode = ((OptionOneRadio.IsChecked == true) ? ProbeMode.First : ProbeMode.Second);
        // Writes the selected name back through the lookup that matches the probe kind, reversing
        // the lookup LoadValues used.
        if (!(probe is TargetKindSetting target))
        {
            if (!(probe is ProtocolSetting protocol))
            {
                if (probe is ActionSetting action)
                {
                    action.Action = ActionNames.Instance[SelectedName ?? string.Empty];
                }
            }
            else
            {
                protocol.Protocol2 = ProtocolNames.Instance[SelectedName ?? string.Empty];
            }
        }
        else
        {
            target.Target3 = TargetNames.Instance[(SelectedName ?? string.Empty)];
        }

        // A true result tells the caller that Target holds the saved values.
        CloseWithResult(true);
    }
}
