using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using Microsoft.Win32;
using rdpguard_ui;

namespace Configuration
{
	internal sealed class RuleListWindow : BaseDialog, IComponentConnector
	{
		public RuleListWindow(ProxyList rules, int maxConnections, int windowHours, int durationHours)
		{
			this.InitializeComponent();
			this.defaultMaxConnections = maxConnections;
			this.defaultWindowHours = windowHours;
			this.defaultDurationHours = durationHours;
			this.LoadRules(rules);
			this.WireEvents();
		}

		protected override string Subtitle
		{
			get
			{
				return StringDecoder.Decode(22419);
			}
		}

		protected override string NavigationUrl
		{
			get
			{
				return ResourceKeys.Hints.RulesPage;
			}
		}

		public ProxyList Rules
		{
			get
			{
				return RuleListWindow.ToProxyList(this.rows);
			}
		}

		private static ProxyList ToProxyList(IEnumerable<Dictionary<string, object>> source)
		{
			return new ProxyList
			{
				Entries = source.Select(delegate(Dictionary<string, object> row)
				{
					BlockRule rule = ((BlockRule)row[StringDecoder.Decode(21219)]).Clone();
					rule.Enabled = (bool)row[StringDecoder.Decode(21135)];
					return rule;
				}).ToArray<BlockRule>()
			};
		}

		private void LoadRules(ProxyList rules)
		{
			this.rows.AddRange(from rule in rules.Entries
			select this.CreateRow(rule.Clone()));
			this.RulesGrid.ItemsSource = this.rows;
			if (this.rows.Count > 0)
			{
				this.RulesGrid.SelectedIndex = 0;
			}
			this.UpdateControls();
		}

		private Dictionary<string, object> CreateRow(BlockRule rule)
		{
			return new Dictionary<string, object>
			{
				{
					StringDecoder.Decode(22392),
					rule
				},
				{
					StringDecoder.Decode(22318),
					rule.Enabled
				},
				{
					StringDecoder.Decode(22310),
					rule.Label
				},
				{
					StringDecoder.Decode(22243),
					(rule.Protocol == Protocol.Any2) ? Strings.Localize(StringDecoder.Decode(22264)) : ProbeProtocolNames.Instance[rule.Protocol]
				},
				{
					StringDecoder.Decode(22151),
					this.Describe(rule)
				}
			};
		}

		private string Describe(BlockRule rule)
		{
			switch (rule.Type)
			{
			case SearchField.Protocol:
				return Strings.FormatString(Strings.Localize(StringDecoder.Decode(22173)), new object[]
				{
					rule.MaxConnections,
					rule.DurationHours
				});
			case SearchField.Username:
				return Strings.FormatString(Strings.Localize(StringDecoder.Decode(22207)), new object[]
				{
					rule.Usernames.Length
				});
			case SearchField.CountryCode:
				return Strings.FormatString(Strings.Localize(StringDecoder.Decode(22105)), new object[]
				{
					rule.Threshold,
					rule.BlockMinutes
				});
			default:
				return Strings.FormatString(Strings.Localize(StringDecoder.Decode(22142)), new object[]
				{
					rule.Threshold,
					rule.BlockMinutes,
					rule.PrefixLength
				});
			}
		}

		private void WireEvents()
		{
			this.RulesGrid.SelectionChanged += (sender, e) => this.UpdateControls();
			this.RulesGrid.MouseDoubleClick += this.OnGridDoubleClick;
			this.MenuAddProtocolItem.Click += (sender, e) => this.AddRule(SearchField.Protocol);
			this.MenuAddProtocol.Click += (sender, e) => this.AddRule(SearchField.Protocol);
			this.MenuAddUsernameItem.Click += (sender, e) => this.AddRule(SearchField.Username);
			this.MenuAddUsername.Click += (sender, e) => this.AddRule(SearchField.Username);
			this.MenuAddIpItem.Click += (sender, e) => this.AddRule(SearchField.CountryCode);
			this.MenuAddIpRange.Click += (sender, e) => this.AddRule(SearchField.CountryCode);
			this.MenuAddSubnetItem.Click += (sender, e) => this.AddRule(SearchField.IPAddress);
			this.MenuAddSubnet.Click += (sender, e) => this.AddRule(SearchField.IPAddress);
			this.EditButton.Click += (sender, e) => this.EditSelected();
			this.MenuEditRule.Click += (sender, e) => this.EditSelected();
			this.DeleteButton.Click += (sender, e) => this.DeleteSelected();
			this.MenuDeleteRule.Click += (sender, e) => this.DeleteSelected();
			this.MenuMoveUpButton.Click += (sender, e) => this.MoveSelected(false);
			this.MenuMoveUp.Click += (sender, e) => this.MoveSelected(false);
			this.MenuMoveDownButton.Click += (sender, e) => this.MoveSelected(true);
			this.MenuMoveDown.Click += (sender, e) => this.MoveSelected(true);
			this.MenuImportFile.Click += (sender, e) => this.ImportRules();
			this.MenuImport.Click += (sender, e) => this.ImportRules();
			this.MenuExportFile.Click += (sender, e) => this.ExportRules();
			this.MenuExport.Click += (sender, e) => this.ExportRules();
			this.MenuSelectAll.Click += (sender, e) => this.RulesGrid.SelectAll();
			this.RefreshButton.Click += (sender, e) => this.Save();
			this.MenuShowInfo.Click += (sender, e) => this.Save();
			this.MenuClose.Click += (sender, e) => this.CloseWithResult(false);
			this.PreviewKeyDown += this.OnPreviewKeyDown;
			this.RulesGrid.ContextMenu.PreviewKeyDown += this.OnPreviewKeyDown;
		}

		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			Key key = (e.Key == Key.System) ? e.SystemKey : e.Key;
			Action action = null;
			switch (Keyboard.Modifiers)
			{
			case ModifierKeys.None:
				switch (key)
				{
				case Key.F2:
					action = new Action(this.EditSelected);
					break;
				case Key.Delete:
					action = new Action(this.DeleteSelected);
					break;
				}
				break;
			case ModifierKeys.Control:
				switch (key)
				{
				case Key.A:
					action = new Action(this.RulesGrid.SelectAll);
					break;
				case Key.E:
					action = new Action(this.ExportRules);
					break;
				case Key.I:
					action = new Action(this.ImportRules);
					break;
				case Key.S:
					action = new Action(this.Save);
					break;
				case Key.Up:
					action = () => this.MoveSelected(false);
					break;
				case Key.Down:
					action = () => this.MoveSelected(true);
					break;
				}
				break;
			case ModifierKeys.Alt:
				switch (key)
				{
				case Key.D:
					action = () => this.AddRule(SearchField.CountryCode);
					break;
				case Key.P:
					action = () => this.AddRule(SearchField.Protocol);
					break;
				case Key.S:
					action = () => this.AddRule(SearchField.IPAddress);
					break;
				case Key.U:
					action = () => this.AddRule(SearchField.Username);
					break;
				}
				break;
			}
			if (action == null)
			{
				return;
			}
			e.Handled = true;
			action();
		}

		private BlockRule CreateDefaultRule(SearchField type)
		{
			return new BlockRule
			{
				Type = type,
				Threshold = ((type == SearchField.CountryCode) ? 5 : 10),
				MaxConnections = this.defaultMaxConnections,
				WindowMinutes = (int)TimeSpan.FromHours((double)this.defaultWindowHours).TotalMinutes,
				DurationHours = this.defaultDurationHours
			};
		}

		private void AddRule(SearchField type)
		{
			if (!this.MenuAddRule.IsEnabled)
			{
				return;
			}
			BlockRule rule = this.CreateDefaultRule(type);
			if (rule.Type == SearchField.Protocol)
			{
				Protocol[] used = (from r in this.Rules.Entries
				where r.Type == SearchField.Protocol
				select r.Protocol).ToArray<Protocol>();
				Protocol[] available = ProbeProtocolNames.Instance.Keys.Except(used).ToArray<Protocol>();
				if (available.Length == 0)
				{
					this.StatusText.Text = Strings.Localize(StringDecoder.Decode(21960));
					this.StatusText.Visibility = Visibility.Visible;
					return;
				}
				rule.Protocol = available[0];
			}
			RuleEditorWindow editor = new RuleEditorWindow(rule, this.Rules);
			bool? flag = editor.ShowDialog();
			if (!(flag ?? false))
			{
				return;
			}
			Dictionary<string, object> dictionary = this.CreateRow(editor.BuildRule);
			this.rows.Add(dictionary);
			this.RulesGrid.Items.Refresh();
			this.RulesGrid.SelectedItem = dictionary;
			this.UpdateControls();
		}

		private void EditSelected()
		{
			if (this.RulesGrid.SelectedItems.Count != 1)
			{
				return;
			}
			Dictionary<string, object> dictionary = this.RulesGrid.SelectedItem as Dictionary<string, object>;
			if (dictionary == null)
			{
				return;
			}
			BlockRule rule = ((BlockRule)dictionary[StringDecoder.Decode(21738)]).Clone();
			rule.Enabled = (bool)dictionary[StringDecoder.Decode(21743)];
			RuleEditorWindow editor = new RuleEditorWindow(rule, this.Rules);
			bool? flag = editor.ShowDialog();
			if (!(flag ?? false))
			{
				return;
			}
			Dictionary<string, object> dictionary2 = this.CreateRow(editor.BuildRule);
			this.rows[this.rows.IndexOf(dictionary)] = dictionary2;
			this.RulesGrid.Items.Refresh();
			this.RulesGrid.SelectedItem = dictionary2;
		}

		private void DeleteSelected()
		{
			Dictionary<string, object>[] array = this.GetSelectedRows();
			if (array.Length == 0)
			{
				return;
			}
			string str = (array.Length == 1) ? Strings.FormatString(Strings.Localize(StringDecoder.Decode(21677)), new object[]
			{
				((BlockRule)array[0][StringDecoder.Decode(21570)]).Label
			}) : Strings.FormatString(Strings.Localize(StringDecoder.Decode(21744)), new object[]
			{
				array.Length
			});
			if (MessageBox.Show(this, str, base.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
			{
				return;
			}
			HashSet<Dictionary<string, object>> hs = new HashSet<Dictionary<string, object>>(array);
			this.rows.RemoveAll(new Predicate<Dictionary<string, object>>(hs.Contains));
			this.RefreshGrid(Array.Empty<Dictionary<string, object>>());
		}

		private Dictionary<string, object>[] GetSelectedRows()
		{
			HashSet<Dictionary<string, object>> hashSet = new HashSet<Dictionary<string, object>>(this.RulesGrid.SelectedItems.Cast<Dictionary<string, object>>());
			return (from row in this.rows
			where hashSet.Contains(row)
			select row).ToArray<Dictionary<string, object>>();
		}

		private void RefreshGrid(Dictionary<string, object>[] selection)
		{
			this.RulesGrid.Items.Refresh();
			this.RulesGrid.UnselectAll();
			int num = 0;
			while (num < selection.Length)
			{
				Dictionary<string, object> item = selection[num];
				this.RulesGrid.SelectedItems.Add(item);
				num++;
			}
			this.UpdateControls();
		}

		private void MoveSelected(bool down)
		{
			Dictionary<string, object>[] array = this.GetSelectedRows();
			if (array.Length == 0)
			{
				return;
			}
			int num = this.rows.IndexOf(array[0]);
			int num2 = this.rows.IndexOf(array[array.Length - 1]);
			if (down ? (num2 == this.rows.Count - 1) : (num == 0))
			{
				return;
			}
			HashSet<Dictionary<string, object>> hs = new HashSet<Dictionary<string, object>>(array);
			this.rows.RemoveAll(new Predicate<Dictionary<string, object>>(hs.Contains));
			this.rows.InsertRange(down ? (num2 + 2 - array.Length) : (num - 1), array);
			this.RefreshGrid(array);
			this.RulesGrid.ScrollIntoView(down ? array[array.Length - 1] : array[0]);
		}

		private void Save()
		{
			string text = this.Rules.CheckEntries();
			if (text != null)
			{
				this.StatusText.Text = Strings.Localize(text);
				this.StatusText.Visibility = Visibility.Visible;
				return;
			}
			this.CloseWithResult(true);
		}

		private void ImportRules()
		{
			if (!this.MenuImportFile.IsEnabled)
			{
				return;
			}
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				Filter = StringDecoder.Decode(21442)
			};
			if (!openFileDialog.ShowDialog(this).GetValueOrDefault())
			{
				return;
			}
			try
			{
				ProxyList imported = ProxyList.FromJson(File.ReadAllText(openFileDialog.FileName));
				string text = this.MergeRules(imported);
				if (text != null)
				{
					this.StatusText.Text = Strings.Localize(text);
					this.StatusText.Visibility = Visibility.Visible;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, base.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private string MergeRules(ProxyList imported)
		{
			string text = new ProxyList
			{
				Entries = this.Rules.Entries.Concat(imported.Entries).ToArray<BlockRule>()
			}.CheckEntries();
			if (text != null)
			{
				return text;
			}
			Dictionary<string, object>[] array = (from rule in imported.Entries
			select this.CreateRow(rule.Clone())).ToArray<Dictionary<string, object>>();
			this.rows.AddRange(array);
			this.RefreshGrid(array);
			return null;
		}

		private void ExportRules()
		{
			Dictionary<string, object>[] array = this.GetSelectedRows();
			if (array.Length == 0)
			{
				return;
			}
			SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				Filter = StringDecoder.Decode(21391),
				DefaultExt = StringDecoder.Decode(21331),
				AddExtension = true
			};
			if (!saveFileDialog.ShowDialog(this).GetValueOrDefault())
			{
				return;
			}
			try
			{
				File.WriteAllText(saveFileDialog.FileName, RuleListWindow.ToProxyList(array).ToJson());
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, base.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void UpdateControls()
		{
			Dictionary<string, object>[] array = this.GetSelectedRows();
			bool flag = this.rows.Count < 100;
			bool flag2 = flag && this.rows.Count((Dictionary<string, object> row) => ((BlockRule)row[StringDecoder.Decode(21061)]).Type == SearchField.Protocol) < ProbeProtocolNames.Instance.Keys.Count<Protocol>();
			this.MenuAddRule.IsEnabled = (this.MenuRules.IsEnabled = flag);
			this.MenuAddProtocolItem.IsEnabled = (this.MenuAddProtocol.IsEnabled = flag2);
			this.MenuSelectAll.IsEnabled = (this.rows.Count > 0);
			this.MenuEditRule.IsEnabled = (this.EditButton.IsEnabled = (array.Length == 1));
			this.MenuImport.IsEnabled = (this.MenuImportFile.IsEnabled = flag);
			this.MenuExport.IsEnabled = (this.MenuExportFile.IsEnabled = (this.DeleteButton.IsEnabled = (this.MenuDeleteRule.IsEnabled = array.Length != 0)));
			this.MenuMoveUp.IsEnabled = (this.MenuMoveUpButton.IsEnabled = (array.Length > 0 && this.rows.IndexOf(array[0]) > 0));
			this.MenuMoveDown.IsEnabled = (this.MenuMoveDownButton.IsEnabled = (array.Length > 0 && this.rows.IndexOf(array[array.Length - 1]) < this.rows.Count - 1));
			this.StatusText.Visibility = Visibility.Collapsed;
		}

		[GeneratedCode("PresentationBuildTasks", "9.0.14.0")]
		public void InitializeComponent()
		{
			if (this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Application.LoadComponent(this, new Uri(StringDecoder.Decode(21276), UriKind.Relative));
		}

		[GeneratedCode("PresentationBuildTasks", "9.0.14.0")]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[GeneratedCode("PresentationBuildTasks", "9.0.14.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				this.HelpLink = (Hyperlink)target;
				break;
			case 2:
				this.RulesGrid = (HomeEndDataGrid)target;
				break;
			case 3:
				this.MenuRules = (MenuItem)target;
				break;
			case 4:
				this.MenuAddProtocol = (MenuItem)target;
				break;
			case 5:
				this.MenuAddUsername = (MenuItem)target;
				break;
			case 6:
				this.MenuAddIpRange = (MenuItem)target;
				break;
			case 7:
				this.MenuAddSubnet = (MenuItem)target;
				break;
			case 8:
				this.MenuEditRule = (MenuItem)target;
				break;
			case 9:
				this.MenuDeleteRule = (MenuItem)target;
				break;
			case 10:
				this.MenuMoveUp = (MenuItem)target;
				break;
			case 11:
				this.MenuMoveDown = (MenuItem)target;
				break;
			case 12:
				this.MenuSelectAll = (MenuItem)target;
				break;
			case 13:
				this.MenuImport = (MenuItem)target;
				break;
			case 14:
				this.MenuExport = (MenuItem)target;
				break;
			case 15:
				this.MenuShowInfo = (MenuItem)target;
				break;
			case 16:
				this.MenuClose = (MenuItem)target;
				break;
			case 17:
				this.StatusText = (TextBlock)target;
				break;
			case 18:
				this.MenuAddRule = (MenuItem)target;
				break;
			case 19:
				this.MenuAddProtocolItem = (MenuItem)target;
				break;
			case 20:
				this.MenuAddUsernameItem = (MenuItem)target;
				break;
			case 21:
				this.MenuAddIpItem = (MenuItem)target;
				break;
			case 22:
				this.MenuAddSubnetItem = (MenuItem)target;
				break;
			case 23:
				this.EditButton = (Button)target;
				break;
			case 24:
				this.DeleteButton = (Button)target;
				break;
			case 25:
				this.MenuContext = (MenuItem)target;
				break;
			case 26:
				this.MenuImportFile = (MenuItem)target;
				break;
			case 27:
				this.MenuExportFile = (MenuItem)target;
				break;
			case 28:
				this.MenuMoveUpButton = (MenuItem)target;
				break;
			case 29:
				this.MenuMoveDownButton = (MenuItem)target;
				break;
			case 30:
				this.RefreshButton = (Button)target;
				break;
			case 31:
				this.CloseButton = (Button)target;
				break;
			default:
				this.contentLoaded = true;
				break;
			}
		}

		private void OnGridDoubleClick(object sender, MouseButtonEventArgs e)
		{
			DependencyObject source = e.OriginalSource as DependencyObject;
			if (e.ChangedButton == MouseButton.Left && source != null && ItemsControl.ContainerFromElement(this.RulesGrid, source) is DataGridRow)
			{
				this.EditSelected();
			}
		}

		private readonly List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

		private readonly int defaultMaxConnections;

		private readonly int defaultWindowHours;

		private readonly int defaultDurationHours;

		internal Hyperlink HelpLink;

		internal HomeEndDataGrid RulesGrid;

		internal MenuItem MenuRules;

		internal MenuItem MenuAddProtocol;

		internal MenuItem MenuAddUsername;

		internal MenuItem MenuAddIpRange;

		internal MenuItem MenuAddSubnet;

		internal MenuItem MenuEditRule;

		internal MenuItem MenuDeleteRule;

		internal MenuItem MenuMoveUp;

		internal MenuItem MenuMoveDown;

		internal MenuItem MenuSelectAll;

		internal MenuItem MenuImport;

		internal MenuItem MenuExport;

		internal MenuItem MenuShowInfo;

		internal MenuItem MenuClose;

		internal TextBlock StatusText;

		internal MenuItem MenuAddRule;

		internal MenuItem MenuAddProtocolItem;

		internal MenuItem MenuAddUsernameItem;

		internal MenuItem MenuAddIpItem;

		internal MenuItem MenuAddSubnetItem;

		internal Button EditButton;

		internal Button DeleteButton;

		internal MenuItem MenuContext;

		internal MenuItem MenuImportFile;

		internal MenuItem MenuExportFile;

		internal MenuItem MenuMoveUpButton;

		internal MenuItem MenuMoveDownButton;

		internal Button RefreshButton;

		internal Button CloseButton;

		private bool contentLoaded;
	}
}
