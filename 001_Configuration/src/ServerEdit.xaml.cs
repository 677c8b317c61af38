/*
 * Runs the dialog that edits one block rule. The constructor fills the form from a clone of the
 * given rule, with sections shown by the rule's type. BuildRule turns the form back into a new
 * rule. Save checks that rule against the other entries of the shared list and closes only when
 * the check passes. Layout, move and error-text changes all call UpdateDpi, which keeps the
 * window's height and position inside the current monitor's working area.
 */
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;
using System.Xml.Serialization;
using rdpguard_ui;
using DPI = System.Windows.Forms.Screen;

namespace Configuration
{
	internal sealed partial class RuleEditorWindow: BaseDialog, IComponentConnector
	{
		/// <summary>
		/// Combo-box entry for a protocol. Protocol.Any2 shows a fixed localized label instead of a
		/// name from ProbeProtocolNames.
		/// </summary>
		private sealed class ProtocolItem
		{
			public readonly Protocol Protocol;
			public ProtocolItem(Protocol protocol) => Protocol = protocol;
			public override string ToString() => Protocol != Protocol.Any2 ? ProbeProtocolNames.Instance[Protocol] : Strings.Localize("Все протоколы");
		}

		/// <summary>
		/// Combo-box entry for a prefix length. The display text also passes 1 &lt;&lt; (32 -
		/// Hour); for Hour 24 that is 1 &lt;&lt; 8 = 256.
		/// </summary>
		private sealed class HourItem
		{
			public readonly int Hour;
			public HourItem(int hour) => Hour = hour;
			public override string ToString() => Strings.FormatString(Strings.Localize(StringDecoder.Get(18753)), new object[] { Hour, 1 << 32 - Hour });
		}

		/// <summary>
		/// Kept as the base that BuildRule clones on each read, so the type and Name stay fixed
		/// however the form is edited.
		/// </summary>
		private readonly BlockRule InitialValue;

		/// <summary>
		/// Shared rule list. It is read to set the title and to validate on save, and is never
		/// changed here.
		/// </summary>
		private readonly ProxyList RuleList;

		public RuleEditorWindow(BlockRule rule, ProxyList ruleList)
		{
			// Must come first, because Initialize and AttachEvents use the named controls it
			// creates.
			InitializeComponent();
			this.InitialValue = rule.Clone();
			this.RuleList = ruleList;
			Initialize();
			AttachEvents();
		}

		protected override string Subtitle => StringDecoder.Get(21212);

		/// <summary>
		/// Picks the help hint by rule type. Any type not listed falls back to the IP-address hint.
		/// </summary>
		protected override string NavigationUrl => this.InitialValue.Type switch
		{
			SearchField.Protocol => ResourceKeys.Hints.ProtocolRule,
			SearchField.Username => ResourceKeys.Hints.UsernameRule,
			SearchField.CountryCode => ResourceKeys.Hints.CountryCodeRule,
			_ => ResourceKeys.Hints.IPAddressRule,
		};

		/// <summary>
		/// Builds a fresh clone on each read and copies only the fields that belong to the rule's
		/// type, so fields for other types keep their initial values. An unchecked or indeterminate
		/// box counts as false.
		/// </summary>
		public BlockRule BuildRule
		{
			get
			{
				BlockRule s = this.InitialValue.Clone();
				s.Label = this.nameBox.Text.Trim();
				s.Enabled = this.enabledBox.IsChecked ?? false;
				s.Protocol = ((ProtocolItem)this.protocolBox.SelectedItem).Protocol;
				s.DurationHours = this.expiryHours.Value;
				s.Notify = this.caseSensitiveBox.IsChecked ?? false;
				if (s.Type == SearchField.Protocol)
				{
					s.MaxConnections = this.attemptLimit.Value;
					s.WindowMinutes = GetDuration(this.lockoutDuration, this.lockoutUnitBox);
				}
				// One name per line. Entries are trimmed and blanks dropped, and duplicates are
				// removed ignoring case when Notify is set. For example, " Admin\r\n\r\nadmin "
				// gives one entry when Notify is set and two when it is not.
				if (s.Type == SearchField.Username)
					s.Usernames = this.usernamesBox.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select((string x) => x.Trim()).Where((string x) => x.Length > 0).Distinct(s.Notify ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal).ToArray();
				if (s.Type == SearchField.IPAddress)
					s.SubnetMode = this.modeBox.SelectedIndex != 0 ? 1 : 0;
				if (s.Type == SearchField.IPAddress || s.Type == SearchField.CountryCode)
				{
					s.Threshold = this.windowCount.Value;
					s.BlockMinutes = GetDuration(this.windowDuration, this.windowUnitBox);
				}
				if (s.Type == SearchField.IPAddress)
					s.PrefixLength = ((HourItem)this.hoursBox.SelectedItem).Hour;
				return s;
			}
		}

		private void Initialize()
		{
			// The title text depends on whether a rule with this Name is already in the list.
			Title = Strings.Localize(this.RuleList.Entries.Any(r => r.Name == this.InitialValue.Name) ? StringDecoder.Get(21097) : StringDecoder.Get(21220));
			bool isProtocol = this.InitialValue.Type == SearchField.Protocol;
			bool isUsername = this.InitialValue.Type == SearchField.Username;
			bool isIPAddress = this.InitialValue.Type == SearchField.IPAddress;
			bool isCountryCode = this.InitialValue.Type == SearchField.CountryCode;
			this.fieldLabel.Text = Strings.Localize(this.InitialValue.Type switch
			{
				SearchField.Protocol => StringDecoder.Get(21050),
				SearchField.Username => StringDecoder.Get(20949),
				SearchField.CountryCode => StringDecoder.Get(20926),
				_ => StringDecoder.Get(20846),
			});
			this.fieldDescription.Text = Strings.Localize(this.InitialValue.Type switch
			{
				SearchField.Protocol => StringDecoder.Get(20765),
				SearchField.Username => StringDecoder.Get(20715),
				SearchField.CountryCode => StringDecoder.Get(20650),
				_ => StringDecoder.Get(20421),
			});
			this.ProtocolPanel.Visibility = isProtocol ? Visibility.Visible : Visibility.Collapsed;
			this.UsernamePanel.Visibility = isUsername ? Visibility.Visible : Visibility.Collapsed;
			this.limitPanel.Visibility = isIPAddress | isCountryCode ? Visibility.Visible : Visibility.Collapsed;
			// Sets both panels to the same visibility by chained assignment.
			this.thresholdPanel.Visibility = this.durationPanel.Visibility = isIPAddress ? Visibility.Visible : Visibility.Collapsed;
			this.hoursPanel.Visibility = isUsername | isCountryCode ? Visibility.Visible : Visibility.Collapsed;
			this.Height = isIPAddress ? 910 : 760;
			this.nameBox.MaxLength = 100;
			this.nameBox.Text = this.InitialValue.Label;
			this.enabledBox.IsChecked = this.InitialValue.Enabled;
			IEnumerable<Protocol> protocols = ProbeProtocolNames.Instance.Keys.AsEnumerable();
			// Only non-protocol rules can choose Any2. First below throws if InitialValue.Protocol
			// is not among the items.
			if (!isProtocol)
				protocols = new[] { Protocol.Any2 }.Concat(protocols);
			this.protocolBox.ItemsSource = protocols.Select(x => new ProtocolItem(x)).ToArray();
			this.protocolBox.SelectedItem = this.protocolBox.Items.Cast<ProtocolItem>().First(x => x.Protocol == this.InitialValue.Protocol);
			this.ProtocolHint.Text = Strings.Localize(isProtocol ? StringDecoder.Get(20400) : isCountryCode ? StringDecoder.Get(20382) : StringDecoder.Get(20473));
			if (isCountryCode)
			{
				this.rangeHint.Text = Strings.Localize(StringDecoder.Get(20331));
				this.rangeSubHint.Text = Strings.Localize(StringDecoder.Get(20227));
				this.rangeNote.Text = Strings.Localize(StringDecoder.Get(20282));
			}
			this.attemptLimit.Maximum = 100;
			this.attemptLimit.Value = this.InitialValue.MaxConnections;
			SetDuration(this.lockoutDuration, this.lockoutUnitBox, this.InitialValue.WindowMinutes);
			this.usernamesBox.Text = string.Join(Environment.NewLine, this.InitialValue.Usernames);
			this.caseSensitiveBox.IsChecked = this.InitialValue.Notify;
			this.modeBox.Items.Add(Strings.Localize(StringDecoder.Get(20179)));
			this.modeBox.Items.Add(Strings.Localize(StringDecoder.Get(20214)));
			this.modeBox.SelectedIndex = this.InitialValue.SubnetMode != 0 ? 1 : 0;
			// For non-country rules the cap is the address count of the widest allowed prefix. A
			// smallest prefix of 24 gives 1 << 8 = 256.
			this.windowCount.Maximum = isCountryCode ? 1000 : 1 << 32 - BlockRule.AllowedPrefixLengths.Min();
			this.windowCount.Value = this.InitialValue.Threshold;
			SetDuration(this.windowDuration, this.windowUnitBox, this.InitialValue.BlockMinutes);
			this.hoursBox.ItemsSource = BlockRule.AllowedPrefixLengths.Select(x => new HourItem(x)).ToArray();
			// First throws if PrefixLength is not one of BlockRule.AllowedPrefixLengths.
			this.hoursBox.SelectedItem = this.hoursBox.Items.Cast<HourItem>().First(x => x.Hour == this.InitialValue.PrefixLength);
			this.expiryHours.Maximum = 8760;
			this.expiryHours.Value = this.InitialValue.DurationHours;
			// Applies the caps that match the unit each box has just been given, and hides any
			// error text.
			UpdateLimits();
		}

		/// <summary>
		/// Adds the two unit items, so it is called once per box. Whole hours show in the hours
		/// unit (index 1), anything else in minutes. 120 minutes shows as 2 hours; 90 minutes gives
		/// 1.5 hours and shows as 90 minutes. Zero counts as whole and shows as 0 hours.
		/// </summary>
		private static void SetDuration(NumericUpDown control, ComboBox unitBox, int minutes)
		{
			unitBox.Items.Add(Strings.Localize(StringDecoder.Get(19293)));
			unitBox.Items.Add(Strings.Localize(StringDecoder.Get(19018)));
			double hours = TimeSpan.FromMinutes(minutes).TotalHours;
			unitBox.SelectedIndex = hours == Math.Truncate(hours) ? 1 : 0;
			control.Maximum = unitBox.SelectedIndex == 1 ? 999 : BlockRule.MaxWindowMinutes;
			control.Value = unitBox.SelectedIndex == 1 ? (int)hours : minutes;
		}

		/// <summary>
		/// The reverse of SetDuration, always returning minutes. 3 in the hours unit gives 180, and
		/// minute values pass through unchanged.
		/// </summary>
		private static int GetDuration(NumericUpDown control, ComboBox unitBox)
		{
			if (unitBox.SelectedIndex != 1)
				return control.Value;
			return (int)TimeSpan.FromHours(control.Value).TotalMinutes;
		}

		private void AttachEvents()
		{
			this.Loaded += Window_Loaded;
			this.rootGrid.SizeChanged += Window_SizeChanged;
			LocationChanged += Window_LocationChanged;
			this.errorText.SizeChanged += ErrorText_SizeChanged;
			this.lockoutUnitBox.SelectionChanged += LockoutUnitBox_SelectionChanged;
			this.windowUnitBox.SelectionChanged += WindowUnitBox_SelectionChanged;
			this.saveButton.Click += SaveButton_Click;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) => UpdateDpi();

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e) => UpdateDpi();

		private void Window_LocationChanged(object sender, EventArgs e) => UpdateDpi();

		/// <summary>
		/// Deferred through the dispatcher so the resize runs after the current layout pass has
		/// measured the new error text.
		/// </summary>
		private void ErrorText_SizeChanged(object sender, SizeChangedEventArgs e) => Dispatcher.BeginInvoke(new Action(UpdateDpi));

		private void UpdateDpi()
		{
			// Runs only for a loaded, normal-state window that has a Win32 handle. Maximized or
			// minimized windows are left alone.
			if (IsLoaded && WindowState == WindowState.Normal && PresentationSource.FromVisual(this) is System.Windows.Interop.HwndSource source)
			{
				var workingArea = DPI.FromHandle(source.Handle).WorkingArea;
				var dpi = source.CompositionTarget.TransformFromDevice;
				// The screen's working area is in device pixels. TransformFromDevice converts its
				// corners to WPF units before they are compared with Height and Top.
				var workingArea0 = new Rect(dpi.Transform(new Point(workingArea.Left, workingArea.Top)), dpi.Transform(new Point(workingArea.Right, workingArea.Bottom)));
				MaxHeight = workingArea0.Height;
				FitToElement(this.rootGrid);
				// Keeps Height between MinHeight and the working-area height.
				Height = Math.Min(MaxHeight, Math.Max(Height, MinHeight));
				// Moves the window up so its bottom stays on screen, but never above the top of
				// the working area. With an area from 0 to 1040, Height 910 and Top 300, Top
				// becomes min(300, 130) = 130.
				Top = Math.Max(workingArea0.Top, Math.Min(Top, workingArea0.Bottom - Height));
			}
		}

		private void UpdateLimits()
		{
			// The hours unit caps at 999. Minutes use BlockRule.MaxWindowMinutes.
			this.lockoutDuration.Maximum = this.lockoutUnitBox.SelectedIndex == 1 ? 999 : BlockRule.MaxWindowMinutes;
			this.windowDuration.Maximum = this.windowUnitBox.SelectedIndex == 1 ? 999 : BlockRule.MaxWindowMinutes;
			// Changing a unit also hides an earlier save error.
			this.errorText.Visibility = Visibility.Collapsed;
		}

		private void LockoutUnitBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateLimits();

		private void WindowUnitBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateLimits();

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			BlockRule rule = BuildRule;
			// Validates a copy of the list in which any entry with the same Name is replaced by
			// the built rule, or the rule is appended when it is new. CheckEntries returns null on
			// success or an error text. The shared list itself is not changed.
			string error = new ProxyList { Entries = this.RuleList.Entries.Where(r => r.Name != rule.Name).Concat(new SingleItemSequence<BlockRule>(rule)).ToArray() }.CheckEntries();
			// On error the dialog stays open and shows the localized message. Its size change then
			// triggers UpdateDpi through ErrorText_SizeChanged.
			if (error != null)
			{
				this.errorText.Text = Strings.Localize(error);
				this.errorText.Visibility = Visibility.Visible;
			}
			else
				CloseWithResult(true);
		}
	}
}
