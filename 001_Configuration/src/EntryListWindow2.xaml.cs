/*
 * Edits a list of host entries in a grid and sends the list to a service through MessageHub. The
 * grid is backed by a plain List of EntryRow wrappers. Every edit reads the selected rows in grid
 * order, changes that list, then calls SelectRows to refresh the grid and restore the selection.
 * The secondary flag, fixed at construction, chooses the texts and icons, the MessageHub send
 * method and event, and the rule for accepting imported entries. A TimeoutWatcher runs each send,
 * and the window gives it callbacks that subscribe to a MessageHub event, report progress, and
 * close the window with a true result on completion. While the watcher runs, closing is cancelled,
 * shortcuts are ignored and controls are disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Newtonsoft.Json;
using rdpguard_ui;

namespace Configuration
{
    /// <summary>Окно внесения и удаления адресов/подсетей.</summary>
    internal sealed partial class EntryListWindow2 : BaseDialog
    {
        /// <summary>Признак альтернативного режима окна.</summary>
        private readonly bool isSecondary;
        /// <summary>Наблюдатель за выполнением отправки списка.</summary>
        private readonly TimeoutWatcher<HostListMessage> watcher;

        /// <summary>Создаёт экземпляр класса.</summary>
        /// <param name="entries">Список адресов и подсетей.</param>
        /// <param name="secondary">Признак альтернативного режима окна.</param>
        public EntryListWindow2(HostEntry[] entries, bool secondary)
        {
            isSecondary = secondary;
            // Must run before InitializeView, because that method uses the named grid, icons and
            // columns this call creates.
            InitializeComponent();
            // The watcher is built before InitializeView because UpdateControls, called at the end
            // of that method, reads watcher.IsRunning. The callbacks send subscription, completion
            // and progress back to this window, and the last one shuts MessageHub down.
            watcher = new(
                Dispatcher,
                a => Subscribe(a),
                a => Unsubscribe(a),
                a => OnCompleted(a),
                a => OnProgress(a),
                null,
                () => MessageHub.Shutdown()
            );

            // Entries must not be null: the array is projected straight into the list that becomes
            // the grid's ItemsSource.
            InitializeView(entries, secondary);
            AttachEvents();
        }

        /// <summary>Получает список адресов и подсетей.</summary>
        public HostEntry[] Entries => Rows.Select(a => a.Entry).ToArray();

        /// <inheritdoc/>
        protected override string Subtitle => isSecondary ? StringDecoder.Decode(8378) : StringDecoder.Decode(8324);

        /// <summary>Получает список заполнения таблицы адресов и подсетей.</summary>
        private List<EntryRow> Rows => (List<EntryRow>)EntryGrid.ItemsSource;

        /// <inheritdoc />
        protected override string NavigationUrl => AppResources.DialogMode.EntryListUrl;

        /// <summary>Получает раздел справки для текущего режима окна.</summary>
        private GridColumn HelpTopic => isSecondary ? GridColumn.Status : GridColumn.Country;

        /// <summary>Выполняет прочие действия первоначальной инициализации формы.</summary>
        /// <param name="entries">Список адресов и подсетей. Не может быть <see langword="null" />.</param>
        /// <param name="secondary">Признак альтернативного режима окна.</param>
        private void InitializeView(HostEntry[] entries, bool secondary)
        {
            Title = Strings.Localize(secondary ? StringDecoder.Decode(8272) : StringDecoder.Decode(8267));
            StatusText.Text = Strings.Localize(secondary ? StringDecoder.Decode(8208) : StringDecoder.Decode(8314));

            OkIcon.Visibility = secondary ? Visibility.Collapsed : Visibility.Visible;
            WarningIcon.Visibility = secondary ? Visibility.Visible : Visibility.Collapsed;

            // The Rows property casts ItemsSource back to this List, so every later edit changes
            // the list the grid displays. Because List raises no change notifications, each edit
            // relies on SelectRows calling Items.Refresh.
            EntryGrid.ItemsSource = entries.Select(a => new EntryRow(a)).ToList();
            // The notice is shown only when the process lacks administrator rights.
            NoticeText.Visibility = Privileges.IsAdministrator ? Visibility.Collapsed : Visibility.Visible;

            if (!secondary)
                AddressColumn.Header = Strings.Localize(StringDecoder.Decode(24400));

            // Sets the initial enabled state, which needs a selection for Edit, Delete, Export and
            // Move, so those start disabled.
            UpdateControls();
        }

        /// <summary>Подключает события различных элементов.</summary>
        private void AttachEvents()
        {
            // Blocks closing while a send is in progress, so the watcher's callbacks never outlive
            // the window mid-send.
            Closing += (a, b) => { if (watcher.IsRunning) b.Cancel = true; };
            // The watcher is disposed only after the window has actually closed, since Closing
            // cancels any close attempted while it runs.
            Closed += (a, b) => watcher.Dispose();
            RefreshLink.Click += (a, b) => TryOpenHelp(HelpTopic, 0);

            EntryGrid.SelectionChanged += (a, b) => UpdateControls();
            // Marking the event handled suppresses the grid's built-in sort, which would not
            // reorder the backing list. SortRows reorders Rows itself.
            EntryGrid.Sorting += (a, b) => { b.Handled = true; SortRows(b.Column); };
            // Opens the editor only for a left double click that lands inside a row container.
            // Clicks on headers or empty grid space find no row and do nothing.
            EntryGrid.MouseDoubleClick += (a, b) => { if (b.ChangedButton == MouseButton.Left && FindRow(b.OriginalSource) != null) EditSelected(); };
            // Uses the preview event so the window sees shortcuts before the grid handles keys
            // such as Delete or arrows itself.
            PreviewKeyDown += OnPreviewKeyDown;

            AddButton.Click += (a, b) => AddEntries(); AddMenuItem.Click += (a, b) => AddEntries();
            EditButton.Click += (a, b) => EditSelected(); EditMenuItem.Click += (a, b) => EditSelected();

            DeleteButton.Click += (a, b) => DeleteSelected(); DeleteMenuItem.Click += (a, b) => DeleteSelected();
            MoveUpMenuItem.Click += (a, b) => Move(false); MoveUpContextItem.Click += (a, b) => Move(false);
            MoveDownMenuItem.Click += (a, b) => Move(true); MoveDownContextItem.Click += (a, b) => Move(true);

            ImportMenuItem.Click += (a, b) => Import(); ImportContextItem.Click += (a, b) => Import();
            ExportMenuItem.Click += (a, b) => Export(); ExportContextItem.Click += (a, b) => Export();

            SelectAllMenuItem.Click += (a, b) => EntryGrid.SelectAll();
            TestContextItem.Click += (a, b) => SendEntries();

            TestMenuItem.Click += (a, b) => SendEntries();
            CloseMenuItem.Click += (a, b) => this.CloseWithResult(false);
        }

        /// <summary>Получает строку, для которой выполняется действие.</summary>
        /// <param name="source">Визуальный элемент, в контексте которого выполняется действие.</param>
        /// <returns>Строка таблицы или <see langword="null" />, если она не найдена.</returns>
        private DataGridRow FindRow(object source) => (source is DependencyObject element ? ItemsControl.ContainerFromElement(EntryGrid, element) : null) as DataGridRow;

        /// <summary>Получает выбранные строки таблицы адресов.</summary>
        /// <returns>Массив выбранных строк в том порядке, в котором они расположены в таблице.</returns>
        private EntryRow[] GetSelectedRows() => Rows.Where(new HashSet<EntryRow>(EntryGrid.SelectedItems.Cast<EntryRow>()).Contains).ToArray();

        /// <summary>Выделяет заданный набор строк и сбрасывает выделение остальных в таблице.</summary>
        /// <param name="rows">Массив строк, которые нужно выделить. Не может быть <see langword="null" />.</param>
        private void SelectRows(EntryRow[] rows)
        {
            // Needed because Rows is a plain List, so the grid does not learn of added, removed or
            // reordered items until its view is refreshed.
            EntryGrid.Items.Refresh();
            // Clears the old selection first, so only the given rows end up selected. Rows no
            // longer in the list are simply absent from the grid after the refresh.
            EntryGrid.UnselectAll();

            foreach (EntryRow row in rows)
                EntryGrid.SelectedItems.Add(row);

            UpdateControls();
        }

        /// <summary>Добавляет новые адреса и подсети.</summary>
        private void AddEntries()
        {
            // Each editing action proceeds only when TryOpenHelp returns true, and otherwise
            // returns without change.
            if (!TryOpenHelp(HelpTopic, 0))
                return;

            AddressEditWindow dialog = new(null, isSecondary ? 1 : 0, null) { SummaryText = AppResources.DialogMode.AddEntriesSummary };

            if (dialog.ShowDialog() != true)
                return;

            // The selection is captured before new rows are appended, so after SelectRows the
            // previous selection stays and the new rows, added at the end, are left unselected.
            EntryRow[] selected = GetSelectedRows();

            Rows.AddRange(dialog.ParsedEntries.Select(a => new EntryRow(a)));
            SelectRows(selected);
        }

        /// <summary>Заменяет выделенные записи отредактированными.</summary>
        private void EditSelected()
        {
            // Selected rows come back in grid order, which is also the order in which their
            // entries are passed to the editor.
            EntryRow[] selected = GetSelectedRows();

            if (selected.Length == 0)
                return;

            if (!TryOpenHelp(HelpTopic, 0))
                return;

            HostEntry[] entries = selected.Select(a => a.Entry).ToArray();
            AddressEditWindow dialog = new(entries, isSecondary ? 1 : 0, null) { SummaryText = AppResources.DialogMode.EditEntriesSummary };

            if (dialog.ShowDialog() != true)
                return;

            // Edited rows are paired with the original selection by position: the i-th parsed
            // entry replaces the i-th selected row. This depends on the dialog returning at least
            // as many entries as were selected.
            EntryRow[] edited = dialog.ParsedEntries.Select(a => new EntryRow(a)).ToArray();
            // Keys are EntryRow instances compared by reference, so only the exact row objects
            // that were selected are replaced, even if another row holds an equal entry.
            Dictionary<EntryRow, EntryRow> replacements = [];

            for (int i = 0; i < selected.Length; i++)
                replacements.Add(selected[i], edited[i]);

            // Replacement happens in place, so each edited row keeps its original position. For
            // rows A B C with B edited to B', the result is A B' C.
            for (int i = 0; i < Rows.Count; i++)
            {
                if (replacements.TryGetValue(Rows[i], out EntryRow replacement))
                    Rows[i] = replacement;
            }

            // The new row objects are selected, because the old ones are no longer in the list.
            SelectRows(edited);
        }

        /// <summary>Удаляет выделенные записи.</summary>
        private void DeleteSelected()
        {
            if (!TryOpenHelp(HelpTopic, 0))
                return;

            // An empty selection gives an empty set, so RemoveAll removes nothing, and the call
            // still clears the selection.
            HashSet<EntryRow> selected = new(GetSelectedRows());

            Rows.RemoveAll(selected.Contains);
            SelectRows([]);
        }

        /// <summary>Перемещает выделенные записи на одну позицию.</summary>
        /// <param name="down">Признак перемещения вниз.<br/>
        /// <see langword="false" /> перемещает записи вверх.</param>
        private void Move(bool down)
        {
            if (!TryOpenHelp(HelpTopic, 0))
                return;

            EntryRow[] selected = GetSelectedRows();

            if (selected.Length == 0)
                return;

            // First and last come from the grid-ordered selection, so they are the lowest and
            // highest selected indices.
            int first = Rows.IndexOf(selected[0]);
            int last = Rows.IndexOf(selected[selected.Length - 1]);

            // Nothing moves when the block already touches the edge in the requested direction.
            if (down ? last == Rows.Count - 1 : first == 0)
                return;

            HashSet<EntryRow> selectedSet = [.. selected];

            Rows.RemoveAll(selectedSet.Contains);
            // All selected rows are reinserted as one contiguous block. For A B C D E with B, C
            // selected, moving down removes them (A D E) and inserts at 2 + 2 - 2 = 2, giving A D
            // B C E. Moving up inserts at 1 - 1 = 0, giving B C A D E. A non-contiguous selection
            // is gathered into one block.
            Rows.InsertRange(down ? last + 2 - selected.Length : first - 1, selected);

            // A manual move breaks any sorted order, so the sort arrows on all column headers are
            // cleared.
            foreach (DataGridColumn column in EntryGrid.Columns)
                column.SortDirection = null;

            SelectRows(selected);
            // Scrolls to the leading edge of the moved block, so the row that moved into view is
            // shown.
            EntryGrid.ScrollIntoView(down ? selected[selected.Length - 1] : selected[0]);
        }

        /// <summary>Сортирует записи по адресу или по комментарию.</summary>
        /// <param name="column">Колонка, по которой выполняется сортировка.</param>
        private void SortRows(DataGridColumn column)
        {
            EntryRow[] selected = GetSelectedRows();
            // The column's current direction decides the next one: if it is Ascending the order is
            // reversed and the arrow becomes Descending. If it is null or Descending, ascending
            // order is used.
            bool ascending = ListSortDirection.Ascending == column.SortDirection;
            // Any column other than Comment sorts by address. Entries with a null Host come first,
            // then entries are ordered by range start, then by host name ignoring case. Comment
            // uses the current culture, ignoring case.
            IOrderedEnumerable<EntryRow> ordered = CommentColumn != column
                ? Rows.OrderBy(a => a.Entry.Host != null).ThenBy(a => a.Entry.Range.Start).ThenBy(a => a.Entry.Host, StringComparer.OrdinalIgnoreCase)
                : Rows.OrderBy(a => a.Comment, StringComparer.CurrentCultureIgnoreCase);

            // Descending is produced by reversing the ascending sequence, so rows with equal keys
            // also appear in reverse order.
            EntryRow[] sorted = (ascending ? ordered.Reverse() : ordered).ToArray();

            // Cleared and refilled in place, because the grid's ItemsSource is this very list
            // instance.
            Rows.Clear();
            Rows.AddRange(sorted);

            foreach (DataGridColumn other in EntryGrid.Columns)
                other.SortDirection = null;

            column.SortDirection = ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            SelectRows(selected);
        }

        /// <summary>Обновляет доступность элементов управления.</summary>
        private void UpdateControls()
        {
            // Every control below is disabled while a send runs. Edit, Delete, Export and the Move
            // items also need at least one selected row.
            bool enabled = !watcher.IsRunning;

            AddButton.IsEnabled = AddMenuItem.IsEnabled = enabled;
            EditButton.IsEnabled = EditMenuItem.IsEnabled = enabled && EntryGrid.SelectedItems.Count > 0;
            DeleteButton.IsEnabled = DeleteMenuItem.IsEnabled = enabled && EntryGrid.SelectedItems.Count > 0;

            TestContextItem.IsEnabled = TestMenuItem.IsEnabled = enabled;
            CloseButton.IsEnabled = CloseMenuItem.IsEnabled = enabled;

            EntryGrid.IsEnabled = enabled;

            ImportMenuItem.IsEnabled = ImportContextItem.IsEnabled = enabled;
            ExportMenuItem.IsEnabled = ExportContextItem.IsEnabled = enabled && EntryGrid.SelectedItems.Count > 0;
            MoveUpMenuItem.IsEnabled = MoveUpContextItem.IsEnabled = enabled && EntryGrid.SelectedItems.Count > 0;
            MoveDownMenuItem.IsEnabled = MoveDownContextItem.IsEnabled = enabled && EntryGrid.SelectedItems.Count > 0;

            // The progress line takes up space only once a send has set its text.
            ProgressText.Visibility = string.IsNullOrEmpty(ProgressText.Text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>Выполняет действия по клавиатурным комбинациям.</summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные для события нажатия клавиши. Не может быть <see langword="null" />.</param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts are ignored while a send runs, matching the disabled controls.
            if (watcher.IsRunning) return;

            // Modifiers must match exactly, so for example Ctrl+Shift+A matches no case and falls
            // to default.
            ModifierKeys modifiers = Keyboard.Modifiers;
            Key key = e.Key;

            Action action;

            switch (modifiers)
            {
                case ModifierKeys.None: action = key switch { Key.Insert => AddEntries, Key.F2 => EditSelected, Key.Delete => DeleteSelected, _ => null }; break;
                case ModifierKeys.Control:
                    switch (key)
                    {
                        case Key.A: action = EntryGrid.SelectAll; break;
                        case Key.Up: action = () => Move(false); break;
                        case Key.Down: action = () => Move(true); break;
                        case Key.I: action = Import; break;
                        case Key.E: action = Export; break;
                        case Key.S: action = SendEntries; break;
                        default: action = null; break;
                    } break;

                default: action = null; break;
            }

            // Unmatched keys are left unhandled, so the grid and other controls still receive
            // them.
            if (action is null)
                return;

            action();
            // Handled is set only after the action runs, stopping the grid from also reacting to
            // keys such as Delete or Ctrl+A.
            e.Handled = true;
        }

        /// <summary>Отправляет набор адресов и подсетей службе.</summary>
        private void SendEntries()
        {
            // Guards against a second send from the menu while the first is still being watched.
            if (watcher.IsRunning)
                return;

            if (!TryOpenHelp(HelpTopic, 0))
                return;

            // Without a running MessageHub, the user is warned and no watcher is started.
            if (!MessageHub.IsRunning)
            {
                MessageBox.Show(this, Strings.Localize(StringDecoder.Decode(24144)), Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            ProgressText.Text = Strings.Localize(StringDecoder.Decode(24188));

            // The delegate reads Entries when the watcher invokes it, taking the rows present at
            // that moment. The mode decides whether SendBulkItems or SendItems is used.
            if (isSecondary)
                watcher.Start(() => MessageHub.SendBulkItems(Entries), 20);
            else
                watcher.Start(() => MessageHub.SendItems(Entries), 20);

            // Disables the controls at once, because the watcher is now running.
            UpdateControls();
        }

        /// <summary>Добавляет адреса и подсети из файла.</summary>
        private void Import()
        {
            if (!TryOpenHelp(HelpTopic, 0))
                return;

            OpenFileDialog dialog = new() { Filter = StringDecoder.Decode(24030) };

            if (dialog.ShowDialog(this) != true)
                return;

            try
            {
                // Reading and validation both happen before any row is added, so a file with one
                // bad entry adds nothing.
                HostEntry[] imported = ReadEntries(dialog.FileName, dialog.FilterIndex);
                EntryRow[] selected = GetSelectedRows();

                Rows.AddRange(imported.Select(a => new EntryRow(a)));
                SelectRows(selected);
            }
            catch (Exception ex)
            {
                // Any failure while reading, parsing or validating is shown to the user and leaves
                // the list unchanged.
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Читает адреса и подсети из файла.</summary>
        /// <param name="path">Имя файла. Не может быть <see langword="null" />.</param>
        /// <param name="filterIndex">Номер выбранного фильтра файлов.</param>
        /// <returns>Массив прочитанных адресов и подсетей. Не может быть <see langword="null" />.</returns>
        /// <exception cref="FormatException">Выполняется, если запись не подходит для текущего списка.</exception>
        private HostEntry[] ReadEntries(string path, int filterIndex)
        {
            // Filter index 1, the first filter of the open dialog, is parsed as a HostListMessage
            // document. Any other index is read as text lines: blank lines are skipped, each line
            // is split by SplitComma, the first part becomes the address and the second, if
            // present, the comment.
            HostEntry[] entries = 1 == filterIndex
                ? HostListMessage.Parse(File.ReadAllText(path)).Hosts
                : File.ReadAllLines(path).Where(a => !string.IsNullOrWhiteSpace(a)).Select(StringExtensions.SplitComma).Select(a => new HostEntry(a[0], a.Length > 1 ? a[1] : string.Empty)).ToArray();

            // One null or unacceptable entry rejects the whole file. The acceptance check receives
            // the opposite of the secondary flag.
            if (entries.Any(a => a == null || !a.IsAcceptable(!isSecondary)))
                throw new FormatException(Strings.Localize(isSecondary ? StringDecoder.Decode(23390) : StringDecoder.Decode(23473)));

            return entries;
        }

        /// <summary>Сохраняет выделенные адреса и подсети в файл.</summary>
        private void Export()
        {
            // Only selected rows are exported, in grid order. With nothing selected, no save
            // dialog is shown.
            EntryRow[] selected = GetSelectedRows();

            HostEntry[] entries = selected.Select(a => a.Entry).ToArray();

            if (entries.Length == 0)
                return;

            SaveFileDialog dialog = new() { Filter = StringDecoder.Decode(23334) };

            if (dialog.ShowDialog(this) != true)
                return;

            try
            {
                // The format follows the filter chosen in the save dialog, and its index is passed
                // straight to Format.
                File.WriteAllText(dialog.FileName, Format(entries, dialog.FilterIndex));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>Получает строковое представление списка адресов и подсетей в заданном формате.</summary>
        /// <param name="entries">Список адресов и подсетей. Не может быть <see langword="null" />.</param>
        /// <param name="format">Формат записи.<br/>
        /// 1 — только адреса.<br/>
        /// 2 — адреса с комментариями.<br/>
        /// Иначе — JSON.</param>
        /// <returns>Строковое представление набора адресов и подсетей. Не может быть <see langword="null" />.</returns>
        private static string Format(HostEntry[] entries, int format)
        {
            string text;

            // Formats 1 and 2 join entries with the same separator. Format 2 also appends a
            // decoded delimiter and the comment to each address, and any other value produces
            // JSON.
            if (format == 1)
            {
                string separator = StringDecoder.Decode(23176);

                text = string.Join(separator, entries.Select(a => a.Address));
            }
            else if (format == 2)
            {
                string separator = StringDecoder.Decode(23176);

                text = string.Join(separator, entries.Select(a => a.Address + StringDecoder.Decode(24115) + a.Comment));
            }
            else
                text = JsonConvert.SerializeObject(new Dictionary<string, HostEntry[]> { { StringDecoder.Decode(23018), entries } });

            return text;
        }

        /// <summary>
        /// The mode chooses the MessageHub event: Ping in secondary mode and Refresh otherwise.
        /// Unsubscribe must make the same choice so the watcher detaches the handler it attached.
        /// </summary>
        private void Subscribe(EventHandler<HostListMessage> handler)
        {
            if (isSecondary)
                MessageHub.Ping += handler;
            else
                MessageHub.Refresh += handler;
        }

        private void Unsubscribe(EventHandler<HostListMessage> handler)
        {
            if (isSecondary)
                MessageHub.Ping -= handler;
            else
                MessageHub.Refresh -= handler;
        }

        /// <summary>
        /// A completed send closes the dialog with a true result, and the message content is not
        /// used.
        /// </summary>
        private void OnCompleted(HostListMessage message) => this.CloseWithResult(true);

        /// <summary>
        /// Progress text from the watcher is shown, and UpdateControls is called again so the
        /// progress line's visibility follows whether the text is empty.
        /// </summary>
        private void OnProgress(string text)
        {
            ProgressText.Text = text;
            UpdateControls();
        }

        /// <summary>Строка таблицы адресов и подсетей.</summary>
        private class EntryRow(HostEntry entry)
        {
            /// <summary>Запись, на основе которой заполнена строка.</summary>
            private readonly HostEntry entry = entry;

            /// <summary>Получает запись, на основе которой заполнена строка.</summary>
            public HostEntry Entry => entry;

            /// <summary>Получает адрес или подсеть.</summary>
            public string Address => entry.Address;

            /// <summary>Получает описание диапазона.</summary>
            public string Description => entry.Range.IsRange ? entry.Range.ToRangeString() : string.Empty;

            /// <summary>Получает комментарий.</summary>
            public string Comment => entry.Comment;
        }
    }
}
