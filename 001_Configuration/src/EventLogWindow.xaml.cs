/*
 * Shows a live, scrolling list of notices received from MessageHub, with copy, save, clear and
 * folder-opening commands from a context menu and keyboard shortcuts, and lets the user submit
 * addresses found in the selected text. MessageHub events only queue incoming details into a
 * shared, locked buffer. A 100 ms dispatcher timer drains that buffer into the bound collection,
 * so the list is updated only on the UI thread, and both stores are capped at 1000 items.
 * Submitting goes through an edit dialog and then a TimeoutWatcher that sends one SyncMessage and
 * waits for the Probe reply carrying the same RequestId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Win32;
using rdpguard_ui;

namespace Configuration
{
	internal sealed partial class EventLogWindow : BaseDialog
	{
		protected override string Subtitle
		{
			get
			{
				return StringDecoder.Decode(9800);
			}
		}

		public EventLogWindow()
		{
			// InitializeComponent must run first because the later calls use the named controls it
			// creates; handlers are attached before the timer starts, so the first tick already
			// has FlushPending wired.
			this.InitializeComponent();
			this.InitializeList();
			this.AttachHandlers();
			this.refreshTimer.Start();
			if (MessageHub.IsRunning)
			{
				MessageHub.SendResume();
			}
		}

		private void InitializeList()
		{
			this.entryList.ItemsSource = this.entries;
			WindowSnapper.Attach(this, true, true);
			this.UpdateCount();
		}

		private void AttachHandlers()
		{
			// The address list is recomputed on every selection change and reset to empty when
			// nothing is selected, so UpdateMenu and SubmitAddresses always see addresses that
			// match the current selection.
			new RubberBandSelector(this.entryList).SelectionChanged += delegate(object selection)
			{
				this.selectedAddresses = ((selection != null) ? IpAddressExtractor.ExtractIpAddresses(this.GetSelectedText()) : Array.Empty<string>());
			};
			this.entryList.ContextMenuOpening += delegate(object sender, ContextMenuEventArgs e)
			{
				double cursorLeft = e.CursorLeft;
				// A negative CursorLeft is taken to mean the menu opened without a mouse position,
				// so addresses are refreshed from the current selection here.
				if (cursorLeft < 0.0)
				{
					this.selectedAddresses = IpAddressExtractor.ExtractIpAddresses(this.GetSelectedText());
				}
			};
			this.entryContextMenu.Opened += delegate(object sender, RoutedEventArgs e)
			{
				this.UpdateMenu();
			};
			this.clearMenuItem.Click += delegate(object sender, RoutedEventArgs e)
			{
				this.ClearEntries();
			};
			this.saveMenuItem.Click += delegate(object sender, RoutedEventArgs e)
			{
				this.SaveToFile();
			};
			this.selectAllMenuItem.Click += delegate(object sender, RoutedEventArgs e)
			{
				this.entryList.SelectAll();
			};
			this.copyAllMenuItem.Click += delegate(object sender, RoutedEventArgs e)
			{
				this.CopyToClipboard(this.GetAllText());
			};
			this.copySelectedMenuItem.Click += delegate(object sender, RoutedEventArgs e)
			{
				this.CopyToClipboard(this.GetSelectedText());
			};
			this.copyPathsMenuItem.Click += delegate(object sender, RoutedEventArgs e)
			{
				this.CopyToClipboard(string.Join(Environment.NewLine, this.selectedAddresses));
			};
			this.reportMenuItem.Click += delegate(object sender, RoutedEventArgs e)
			{
				this.SubmitAddresses();
			};
			this.PreviewKeyDown += new KeyEventHandler(this.OnPreviewKeyDown);
			EventHandler<ItemsEventArgs> value = new EventHandler<ItemsEventArgs>(this.OnItemsReceived);
			MessageHub.Notice += value;
			MessageHub.Alert += value;
			this.refreshTimer.Tick += delegate(object sender, EventArgs e)
			{
				this.FlushPending();
			};
			this.openFolderMenuItem.Click += delegate(object sender, RoutedEventArgs e)
			{
				this.OpenLogFolder();
			};
			// MessageHub is reached through its type, so its events would keep this window
			// referenced after closing unless the same delegate instance is removed here.
			this.Closed += delegate(object sender, EventArgs e)
			{
				MessageHub.Notice -= value;
				MessageHub.Alert -= value;
				this.refreshTimer.Stop();
				TimeoutWatcher<SyncMessage> watcher = this.requestWatcher;
				if (watcher != null)
				{
					watcher.Dispose();
				}
				lock (this.pendingDetails)
				{
					this.pendingDetails.Clear();
				}
			};
		}

		/// <summary>
		/// Only queues work under the lock and never touches controls; the timer tick moves items
		/// into the list. Hidden and null details are skipped, and once the queue passes 1000 the
		/// oldest item is dropped.
		/// </summary>
		private void OnItemsReceived(object sender, ItemsEventArgs e)
		{
			NoticeDetail[] array = e.Items;
			if (array == null)
			{
				return;
			}
			lock (this.pendingDetails)
			{
				for (int i = 0; i < array.Length; i++)
				{
					NoticeDetail detail = array[i];
					if (detail != null)
					{
						bool hidden = detail.IsHidden;
						if (!hidden)
						{
							this.pendingDetails.Enqueue(detail);
							if (this.pendingDetails.Count > 1000)
							{
								this.pendingDetails.Dequeue();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The queue is copied and cleared inside the lock, and the list is changed outside it. The
		/// queue holds at most 1000 items, so the trim loop always ends. For example, with 990
		/// entries and 25 pending, the 15 oldest entries are removed and the list ends at 1000.
		/// </summary>
		private void FlushPending()
		{
			NoticeDetail[] array = new NoticeDetail[0];
			lock (this.pendingDetails)
			{
				if (this.pendingDetails.Count == 0)
				{
					return;
				}
				array = this.pendingDetails.ToArray();
				this.pendingDetails.Clear();
			}
			while (this.entries.Count + array.Length > 1000)
			{
				this.entries.RemoveAt(0);
			}
			NoticeDetail[] array2 = array;
			int i = 0;
			while (i < array2.Length)
			{
				NoticeDetail detail = array2[i];
				this.entries.Add(new DiagnosticInfo(detail));
				i++;
			}
			this.UpdateCount();
			// The batch was not empty, so the list has a last item to scroll to.
			this.entryList.ScrollIntoView(this.entries[this.entries.Count - 1]);
		}

		private void ClearEntries()
		{
			lock (this.pendingDetails)
			{
				this.pendingDetails.Clear();
			}
			this.entries.Clear();
			this.UpdateCount();
		}

		private void UpdateCount()
		{
			this.countText.Text = Strings.FormatString(Strings.Localize(StringDecoder.Decode(9784)), new object[]
			{
				this.entries.Count
			});
		}

		private void UpdateMenu()
		{
			bool flag = this.entries.Count > 0;
			this.saveMenuItem.IsEnabled = flag;
			this.selectAllMenuItem.IsEnabled = flag;
			this.clearMenuItem.IsEnabled = flag;
			this.copySelectedMenuItem.IsEnabled = (this.entryList.SelectedItems.Count > 0);
			this.copyAllMenuItem.IsEnabled = flag;
			Visibility visibility = ((this.selectedAddresses.Length != 0) ? Visibility.Visible : Visibility.Collapsed);
			this.targetMenuItem.Visibility = visibility;
			this.copyPathsMenuItem.Visibility = visibility;
			this.reportMenuItem.Visibility = visibility;
			this.spareMenuItem.Visibility = visibility;
			// One address is shown as the header itself; several are shown as a formatted count.
			this.targetMenuItem.Header = ((1 == this.selectedAddresses.Length) ? this.selectedAddresses[0] : Strings.FormatString(Strings.Localize(StringDecoder.Decode(9543)), new object[]
			{
				this.selectedAddresses.Length
			}));
			this.copyPathsMenuItem.Header = Strings.Localize((1 == this.selectedAddresses.Length) ? StringDecoder.Decode(9220) : StringDecoder.Decode(9321));
			this.reportMenuItem.Header = Strings.Localize(StringDecoder.Decode(9089)) + StringDecoder.Decode(9047);
			MenuItem menuItem = this.reportMenuItem;
			// Reporting is enabled only while the hub is running and no request is in flight; a
			// watcher that was never created counts as idle.
			bool enabled = MessageHub.IsRunning;
			bool flag2;
			if (!enabled)
			{
				flag2 = false;
			}
			else
			{
				TimeoutWatcher<SyncMessage> watcher = this.requestWatcher;
				bool? flag3;
				if (watcher == null)
				{
					flag3 = default(bool?);
				}
				else
				{
					flag3 = new bool?(watcher.IsRunning);
				}
				bool? flag4 = flag3;
				flag2 = (flag4.GetValueOrDefault() == false);
			}
			menuItem.IsEnabled = flag2;
		}

		/// <summary>
		/// Stops early when no addresses are selected, when a request is still pending, or when
		/// TryOpenHelp returns false. The hub is checked again after the dialog closes because it
		/// may have stopped while the dialog was open.
		/// </summary>
		private void SubmitAddresses()
		{
			if (this.selectedAddresses.Length == 0)
			{
				return;
			}
			TimeoutWatcher<SyncMessage> watcher = this.requestWatcher;
			bool? flag;
			if (watcher == null)
			{
				flag = default(bool?);
			}
			else
			{
				flag = new bool?(watcher.IsRunning);
			}
			bool? flag2 = flag;
			if (flag2.GetValueOrDefault())
			{
				return;
			}
			if (!this.TryOpenHelp(GridColumn.Rule, 0))
			{
				return;
			}
			AddressEditWindow window = new AddressEditWindow(null, 1, string.Join(Environment.NewLine, this.selectedAddresses))
			{
				SummaryText = ResourceKeys.DialogMode.Block
			};
			if (window.ShowDialog() == true)
			{
				if (!MessageHub.IsRunning)
				{
					this.ShowError(Strings.Localize(StringDecoder.Decode(8868)));
					return;
				}
				Guid guid = Guid.NewGuid();
				SyncMessage request = new SyncMessage
				{
					RequestId = guid.ToString(StringDecoder.Decode(8803)),
					Hosts = window.ParsedEntries
				};
				// The watcher subscribes to Probe only for the duration of the wait and ignores
				// replies whose RequestId differs from this request's GUID. It sends OnProbeResult
				// the matching reply and sends ShowError any failure text.
				this.requestWatcher = new TimeoutWatcher<SyncMessage>(this.Dispatcher, delegate(EventHandler<SyncMessage> handler)
				{
					MessageHub.Probe += handler;
				}, delegate(EventHandler<SyncMessage> handler)
				{
					MessageHub.Probe -= handler;
				}, new Action<SyncMessage>(this.OnProbeResult), new Action<string>(this.ShowError), (SyncMessage message) => message.RequestId == request.RequestId, null);
				this.messageText.Text = Strings.Localize(StringDecoder.Decode(8801));
				this.requestWatcher.Start(delegate
				{
					MessageHub.SendFrame(request);
				}, 20);
			}
		}

		private void OnProbeResult(SyncMessage message)
		{
			// A reply with no Priority, or with any Note, is treated as a failure; the Note
			// becomes the error text, with a localized fallback when it is missing.
			int? priority = message.Priority;
			if (priority == null || message.Note != null)
			{
				string text = message.Note;
				if (text == null)
				{
					text = Strings.Localize(StringDecoder.Decode(8418));
				}
				this.ShowError(text);
				return;
			}
			TextBlock textBlock = this.messageText;
			int? priority2 = message.Priority;
			// A priority of 0 selects a fixed message; any other value is formatted into the text.
			int num = ((priority2.Value == 0) ? 1 : 0);
			textBlock.Text = ((num != 0) ? Strings.Localize(StringDecoder.Decode(18944)) : Strings.FormatString(Strings.Localize(StringDecoder.Decode(8338)), new object[]
			{
				message.Priority.Value
			}));
		}

		private void ShowError(string message)
		{
			this.messageText.Text = Strings.Localize(StringDecoder.Decode(18916));
			MessageBox.Show(this, this.messageText.Text + StringDecoder.Decode(18764) + message, base.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			ModifierKeys modifiers = Keyboard.Modifiers;
			// Modifiers must match exactly, so Ctrl+Shift+C copies everything, while combinations
			// such as Ctrl+Alt+C fall through unhandled.
			if ((ModifierKeys.Control | ModifierKeys.Shift) == modifiers)
			{
				if (Key.C == e.Key)
				{
					this.CopyToClipboard(this.GetAllText());
					e.Handled = true;
				}
				return;
			}
			if (ModifierKeys.Control != modifiers)
			{
				return;
			}
			switch (e.Key)
			{
			case Key.A:
				this.entryList.SelectAll();
				break;
			case Key.C:
				this.CopyToClipboard(this.GetSelectedText());
				break;
			case Key.E:
				this.OpenLogFolder();
				break;
			case Key.L:
				this.ClearEntries();
				break;
			case Key.S:
				this.SaveToFile();
				break;
			default:
				return;
			}
			// Only matched shortcuts are marked handled; other keys keep their normal behaviour.
			e.Handled = true;
		}

		private string GetAllText()
		{
			// The separator is empty because each line already ends with its own decoded
			// terminator.
			string text = "";
			ObservableCollection<DiagnosticInfo> observableCollection = this.entries;
			return string.Join(text, from item in observableCollection
			select item.Text + StringDecoder.Decode(9675));
		}

		private void OpenLogFolder()
		{
			this.OpenLink(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringDecoder.Decode(18695), StringDecoder.Decode(18716)));
		}

		private string GetSelectedText()
		{
			// Selected items go into a set, and the list is then walked in display order, so
			// copied text follows the list order rather than the order of selection.
			HashSet<DiagnosticInfo> selected = new HashSet<DiagnosticInfo>(from object o in this.entryList.SelectedItems
			select o as DiagnosticInfo);
			string text = "";
			IEnumerable<DiagnosticInfo> enumerable = from item in this.entries
			where selected.Contains(item)
			select item;
			return string.Join(text, enumerable.Select((DiagnosticInfo item) => item.Text + StringDecoder.Decode(9709)));
		}

		private void CopyToClipboard(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			// Clipboard.SetText can throw when another process holds the clipboard, so the failure
			// is reported to the user instead of escaping the handler.
			try
			{
				Clipboard.SetText(text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, Strings.FormatString(Strings.Localize(StringDecoder.Decode(18726)), new object[]
				{
					ex.Message
				}), base.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void SaveToFile()
		{
			if (this.entries.Count == 0)
			{
				return;
			}
			SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				FileName = StringDecoder.Decode(18673),
				Filter = Strings.Localize(StringDecoder.Decode(18584))
			};
			bool? flag = saveFileDialog.ShowDialog(this);
			if (flag == true)
			{
				try
				{
					// Encoding.UTF8 makes File.WriteAllText write a byte-order mark before the
					// text.
					File.WriteAllText(saveFileDialog.FileName, this.GetAllText(), Encoding.UTF8);
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, Strings.FormatString(Strings.Localize(StringDecoder.Decode(18593)), new object[]
					{
						ex.Message
					}), base.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
			}
		}

		/// <summary>
		/// Null until the first submission; a watcher that is null or not running means no request
		/// is pending.
		/// </summary>
		private TimeoutWatcher<SyncMessage> requestWatcher;

		/// <summary>
		/// Bound as the list's ItemsSource; it is changed only from the UI thread through the
		/// timer, the menu and the shortcuts.
		/// </summary>
		private readonly ObservableCollection<DiagnosticInfo> entries = new ObservableCollection<DiagnosticInfo>();

		/// <summary>
		/// Shared between the MessageHub handlers, the timer, ClearEntries and the Closed handler;
		/// it also serves as the lock object for all of them.
		/// </summary>
		private readonly Queue<NoticeDetail> pendingDetails = new Queue<NoticeDetail>();

		/// <summary>
		/// Never null: it starts and resets as an empty array, so the Length checks in UpdateMenu
		/// and SubmitAddresses are enough.
		/// </summary>
		private string[] selectedAddresses = Array.Empty<string>();

		/// <summary>
		/// A DispatcherTimer ticks on the window's dispatcher, so FlushPending can update controls
		/// directly.
		/// </summary>
		private readonly DispatcherTimer refreshTimer = new DispatcherTimer
		{
			Interval = TimeSpan.FromMilliseconds(100.0)
		};
	}
}
