/*
 * Runs a WPF dialog that adds, edits or bulk-annotates host entries, with the behaviour chosen by
 * an integer mode (0, 1 or 2) and by how many entries were passed in. The constructor sets the
 * read-only state, then Populate lays out the controls, and only after that are the event handlers
 * attached. Saving validates the input and closes the dialog, and the caller reads ParsedEntries
 * to get the resulting entries. In mode 0, when editing a single entry, a 5-second timer asks
 * MessageHub for the current host groups and shows the matching group's addresses and times.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using rdpguard_ui;

namespace Configuration
{
    internal sealed partial class AddressEditWindow : BaseDialog
    {
        /// <summary>
        /// True when the constructor received at least one entry whose first element is non-null;
        /// it selects the edit texts and keeps the original Created time.
        /// </summary>
        private readonly bool isEditing;
        private readonly int mode;
        private readonly HostEntry[] entries;
        /// <summary>
        /// The host of the single entry being edited, or null when adding or editing several
        /// entries; a non-null value turns on the live lookup panel.
        /// </summary>
        private readonly string lookupHost;
        /// <summary>
        /// Set when the user explicitly clears the comment in multi-entry mode, so that an empty
        /// comment box overwrites comments instead of leaving them unchanged.
        /// </summary>
        private bool commentCleared;
        /// <summary>
        /// Host groups from the last lookup reply; the value is cleared when older than 10 seconds,
        /// when the hub is not running, or when sending fails.
        /// </summary>
        private HostGroup[] lookupGroups;
        private DateTime lookupTime;
        private DispatcherTimer lookupTimer;

        protected override string Subtitle
        {
            get
            {
                // Four subtitles, picked by whether mode is 2 and whether an entry is being
                // edited.
                if (2 != mode)
                {
                    if (!isEditing)
                    {
                        return StringDecoder.dna(21086);
                    }
                    return StringDecoder.dna(21105);
                }
                if (!isEditing)
                {
                    return StringDecoder.dna(20993);
                }
                return StringDecoder.dna(21011);
            }
        }

        private string summaryText = ResourceKeys.Labels.tv;

        public AddressEditWindow(
            HostEntry[] items,
            int mode,
            string address = null)
            : base()
        {
            // A null or empty array leaves first null, which puts the dialog in add mode.
            HostEntry first = ((null != items) ? items.FirstOrDefault() : null);
            entries = items;
            isEditing = null != first;
            this.mode = mode;
            // The fields are assigned before InitializeComponent and Populate because Populate
            // reads IsMultiple, isEditing and lookupHost.
            lookupHost = (IsMultiple ? null : first?.Host);
            InitializeComponent();
            Populate(first, address);
            // Handlers are attached after Populate, so the text and check-box values set during
            // population do not trigger OnAddressChanged, OnCommentChanged or the expiry handlers.
            WireEvents();
        }

        public HostEntry[] ParsedEntries
        {
            get
            {
                // For a single or new entry, each non-blank line of the address box becomes one
                // entry; for example, "a\r\n\r\n b " produces entries for "a" and "b".
                if (!IsMultiple)
                {
                    string[] array = AddressBox.Text.Split(
                    new char[]
                    {
                    '\r',
                    '\n'
                    }, StringSplitOptions.RemoveEmptyEntries);

                    return array.Select(part => part.Trim())
                        .Where(part => part.Length > 0)
                        .Select(CreateEntry)
                        .ToArray();
                }
                // In multi-entry mode the addresses are not editable, so only the comment is
                // applied, to copies of the original entries.
                return entries.Select(ApplyComment).ToArray();
            }
        }

        private bool IsDefaultMode
        {
            get
            {
                return mode == 0;
            }
        }

        private bool IsMultiple
        {
            get
            {
                // Null or one-element input counts as single, so only two or more entries switch
                // to bulk comment editing.
                HostEntry[] items = entries;
                if (null == items)
                {
                    return false;
                }
                return items.Length > 1;
            }
        }

        private bool HasDifferentComments
        {
            get
            {
                // Compares every entry with the first one, treating a null comment and "" as
                // equal; the first entry always matches itself.
                return entries.Any(DiffersFromFirst);
            }
        }

        private bool HasCommentChanges
        {
            get
            {
                // When the box is blank and no clear was requested, nothing will be written, so
                // nothing counts as changed. For example, with comments "a" and "a" and the box
                // holding "a", no entry differs, so Save stays disabled.
                if (commentCleared || !string.IsNullOrWhiteSpace(CommentBox.Text))
                {
                    return entries.Any(DiffersFromText);
                }
                return false;
            }
        }

        public string SummaryText
        {
            get
            {
                return summaryText;
            }
            set
            {
                summaryText = value;
            }
        }

        protected override string NavigationUrl
        {
            get
            {
                return SummaryText;
            }
        }

        private void Populate(
          HostEntry item,
          string address)
        {
            // All four icons are hidden first, so exactly one is shown: the highlight variants in
            // mode 1, and the Alt variants when an entry exists.
            PlainIcon.Visibility = Visibility.Collapsed;
            PlainHighlightIcon.Visibility = Visibility.Collapsed;
            AltIcon.Visibility = Visibility.Collapsed;
            AltHighlightIcon.Visibility = Visibility.Collapsed;
            (1 == mode
                ? (null == item ? PlainHighlightIcon : AltHighlightIcon)
                : (null == item ? PlainIcon : AltIcon)).Visibility = Visibility.Visible;
            AddressBox.Text = address ?? string.Empty;

            // Editing a single entry switches to single-line input and a fixed 400-pixel height;
            // the multi-entry branch further down overrides part of this.
            if (null != item)
            {
                Title = Strings.Localize(StringDecoder.dna(20824));
                HeadingText.Text = Strings.Localize(StringDecoder.dna(20855));
                AddressLabel.Text = Strings.Localize(StringDecoder.dna(20530));
                RangeLabel.Text = Strings.Localize(StringDecoder.dna(20520));
                NoteText.Text = Strings.Localize(StringDecoder.dna(20578));
                AccessHint.Text = Strings.Localize(StringDecoder.dna(20490));
                MinHeight = 400.0;
                Height = 400.0;
                AddressesRow.Height = GridLength.Auto;
                AddressBox.Text = item.Address;
                AddressBox.AcceptsReturn = false;
                AddressBox.Height = 26.0;
                AddressBox.VerticalAlignment = VerticalAlignment.Top;
                CommentBox.Text = item.Comment;
            }
            // Mode 0 overrides the titles and labels set above, so these texts win whenever the
            // mode is 0.
            if (IsDefaultMode)
            {
                Title = Strings.Localize(isEditing ? StringDecoder.dna(19714) : StringDecoder.dna(20079));
                HeadingText.Text = Strings.Localize(StringDecoder.dna(19734));
                AddressLabel.Text = Strings.Localize(StringDecoder.dna(19773));
                RangeLabel.Text = Strings.Localize(isEditing ? StringDecoder.dna(19534) : StringDecoder.dna(19620));
                if (null != lookupHost)
                {
                    ResultBox.Visibility = Visibility.Visible;
                    ResultBox.Text = Strings.Localize(StringDecoder.dna(19549));
                }
            }
            // Starts disabled when the address is blank; OnAddressChanged keeps this current.
            SaveButton.IsEnabled = !string.IsNullOrWhiteSpace(AddressBox.Text);
            ExpiryPanel.Visibility = ((2 == mode && !IsMultiple) ? Visibility.Visible : Visibility.Collapsed);
            // Stored expiries are UTC and shown in local time; without one, the picker defaults to
            // seven days from now but stays unchecked.
            DateTime? expires = item?.Expires?.ToLocalTime();
            DateTime value = expires ?? DateTime.Now.AddDays(7.0);
            ExpiryCheckBox.IsChecked = null != item && item.Expires.HasValue;
            ExpiryPicker.SelectedDate = value;
            TimeZoneText.Text = Strings.FormatString(Strings.Localize(StringDecoder.dna(19475)), new object[] { TimeZoneInfo.Local.DisplayName });
            bool? isChecked = ExpiryCheckBox.IsChecked;
            ExpiryPicker.IsEnabled = isChecked.GetValueOrDefault();
            // The expiry panel appears only for mode 2 with a single entry, so the window grows by
            // 140 pixels to fit it.
            if (2 == mode && !IsMultiple)
            {
                MinHeight += 140.0;
                Height += 140.0;
            }
            if (!IsMultiple)
            {
                return;
            }
            Title = Strings.Localize(StringDecoder.dna(19383));
            HeadingText.Text = Strings.Localize(StringDecoder.dna(19303));
            AddressLabel.Text = Strings.Localize(StringDecoder.dna(19106));
            // The address box becomes a read-only count of the selected entries, because bulk
            // editing only changes comments.
            AddressBox.Text = Strings.FormatString(Strings.Localize(StringDecoder.dna(19086)), new object[] { entries.Length });
            AddressBox.IsReadOnly = true;
            AddressBox.IsTabStop = false;
            AddressBox.Margin = new Thickness(0.0, 0.0, 0.0, 18.0);
            RangeLabel.Visibility = Visibility.Collapsed;
            NoteText.Text = Strings.Localize(StringDecoder.dna(19140));
            ExtraNote.Visibility = Visibility.Visible;
            // When the entries have different comments, no single value can be shown, so the box
            // is emptied and a warning is shown.
            if (HasDifferentComments)
            {
                CommentBox.Clear();
                CommentWarning.Visibility = Visibility.Visible;
            }
            // Save becomes available only once UpdateCommentState finds a real comment change.
            SaveButton.IsEnabled = false;
        }

        private void WireEvents()
        {
            ExpiryCheckBox.Checked += OnExpiryChecked;
            ExpiryCheckBox.Unchecked += OnExpiryUnchecked;
            ExpiryPicker.DateChanged += OnExpiryDateChanged;
            CommentBox.TextChanged += OnCommentChanged;
            ClearLink.Click += OnClearComment;
            AddressBox.TextChanged += OnAddressChanged;
            Loaded += OnLoaded;
            Closed += OnClosed;
            SaveButton.Click += OnSave;
        }

        private DateTime? GetExpiry()
        {
            // An unchecked box means no expiry, which is returned as null.
            if (!ExpiryCheckBox.IsChecked.GetValueOrDefault())
            {
                return null;
            }
            DateTime selected = ExpiryPicker.SelectedDate.Value;
            DateTime? current = entries?.FirstOrDefault()?.Expires;
            // When the picked value formats the same as the stored expiry in local time, the
            // stored UTC value is returned unchanged. This keeps the exact stored instant and
            // avoids a round trip through local time.
            if (current.HasValue)
            {
                string format = StringDecoder.dna(18472);
                if (selected.ToString(format) == current.Value.ToLocalTime().ToString(format))
                {
                    return current;
                }
            }
            // The picker value is taken as local time and converted to UTC for storage.
            return DateTime.SpecifyKind(selected, DateTimeKind.Local).ToUniversalTime();
        }

        private bool ValidateExpiry()
        {
            // Expiry is validated only when it is shown and checked: mode 2, a single entry and
            // the box ticked. Every other case passes.
            if (2 != mode || IsMultiple || !ExpiryCheckBox.IsChecked.GetValueOrDefault())
            {
                return true;
            }
            DateTime? selected = ExpiryPicker.SelectedDate;
            if (!selected.HasValue)
            {
                ValidationText.Text = Strings.Localize(StringDecoder.dna(18329));
                return false;
            }
            DateTime date = selected.GetValueOrDefault();
            // Local times that do not exist are rejected. Local times that occur twice are allowed
            // only if they resolve to the unchanged stored expiry, since converting them again
            // could pick the other offset.
            if (TimeZoneInfo.Local.IsInvalidTime(date)
                || (TimeZoneInfo.Local.IsAmbiguousTime(date) && GetExpiry() != entries?.FirstOrDefault()?.Expires))
            {
                ValidationText.Text = Strings.Localize(StringDecoder.dna(18337));
                return false;
            }
            DateTime? expiry = GetExpiry();
            // An expiry at or before the current UTC time is rejected, so a newly saved entry
            // cannot already be expired.
            if (expiry.HasValue && expiry.GetValueOrDefault() <= DateTime.UtcNow)
            {
                ValidationText.Text = Strings.Localize(StringDecoder.dna(18248));
                return false;
            }
            ValidationText.Text = string.Empty;
            return true;
        }

        private void UpdateCommentState(bool cleared = false)
        {
            if (!IsMultiple)
            {
                return;
            }
            // The comment counts as cleared either after an explicit clear, or when all entries
            // already share one comment and the box is blank.
            commentCleared = cleared || (!HasDifferentComments && string.IsNullOrWhiteSpace(CommentBox.Text));

            // The mixed-comments warning stays visible while the box is empty and no clear has
            // been requested, because saving then keeps each entry's own comment.
            CommentWarning.Visibility = ((HasDifferentComments && string.IsNullOrEmpty(CommentBox.Text) && !commentCleared)
                ? Visibility.Visible
                : Visibility.Collapsed);
            SaveButton.IsEnabled = HasCommentChanges;
        }

        private void RefreshLookup()
        {
            // Groups older than 10 seconds are dropped, so a hub that stops replying leads to the
            // "no data" text instead of stale results.
            if (DateTime.UtcNow - lookupTime > TimeSpan.FromSeconds(10.0))
            {
                lookupGroups = null;
            }
            try
            {
                // The request is only sent here; the reply arrives through the MessageHub.Lookup
                // event and is handled by OnLookup.
                if (MessageHub.IsRunning)
                {
                    MessageHub.SendEmpty();
                }
                else
                {
                    lookupGroups = null;
                }
            }
            catch (Exception)
            {
                lookupGroups = null;
            }
            ShowLookupResult();
        }

        private void OnLookup(
          object sender,
          HostListMessage args)
        {
            // The hub event may be raised on another thread, so the update is moved to the UI
            // thread. A null timer means the dialog has closed, and the late reply is then
            // ignored.
            RunOnUiThread(delegate
            {
                if (null == lookupTimer)
                {
                    return;
                }
                lookupGroups = args.Groups;
                lookupTime = DateTime.UtcNow;
                ShowLookupResult();
            });
        }

        private void ShowLookupResult()
        {
            string key = HostEntry.NormalizeHost(AddressBox.Text);
            // If the user has typed a different host, the lookup for the original host no longer
            // applies, so only a notice is shown.
            if (key != lookupHost)
            {
                ResultBox.Text = Strings.Localize(StringDecoder.dna(18259));
                return;
            }

            HostGroup group = lookupGroups?.FirstOrDefault(item => item.Name == key);
            if (null == group)
            {
                // Two messages: one when a lookup result exists but has no group for this host,
                // and one when no result is available.
                ResultBox.Text = Strings.Localize((null != lookupGroups) ? StringDecoder.dna(18298) : StringDecoder.dna(18192));
                return;
            }

            string addresses = string.Join(StringDecoder.dna(18233), group.Addresses.Select(range => range.ToRangeString()));
            string note = group.Note ?? (group.Ends.HasValue
                ? Strings.Localize(StringDecoder.dna(18236))
                : Strings.Localize(StringDecoder.dna(18298)));
            // For a disabled group that has an end time, a prefix is added before the group's
            // note.
            if (!group.Enabled && group.Ends.HasValue)
            {
                note = Strings.Localize(StringDecoder.dna(18161)) + StringDecoder.dna(18090) + group.Note;
            }
            // Format arguments: the active addresses (or a placeholder when the group is
            // disabled), all addresses (or a placeholder when there are none), the local start and
            // end times (or a fallback text), and the note.
            ResultBox.Text = string.Format(
                Strings.Localize(StringDecoder.dna(18088)),
                group.Enabled ? addresses : Strings.Localize(StringDecoder.dna(18109)),
                addresses.Length > 0 ? addresses : Strings.Localize(StringDecoder.dna(18109)),
                group.Starts?.ToLocalTime().ToString(StringDecoder.dna(17987)) ?? StringDecoder.dna(18011),
                group.Ends?.ToLocalTime().ToString(StringDecoder.dna(17987)) ?? StringDecoder.dna(18011),
                note);
        }

        private HostEntry ApplyComment(HostEntry item)
        {
            // A new object is built so the caller's original entries are left unchanged until the
            // result is accepted.
            HostEntry copy = new HostEntry
            {
                Range = item.Range,
                Host = item.Host,
                Created = item.Created,
                Expires = item.Expires
            };
            string comment;
            // A blank box without an explicit clear keeps each entry's own comment. Otherwise the
            // trimmed text replaces it, including an empty string after a clear.
            if (!commentCleared && string.IsNullOrWhiteSpace(CommentBox.Text))
            {
                comment = item.Comment;
            }
            else
            {
                comment = CommentBox.Text.Trim();
            }
            copy.Comment = comment;
            return copy;
        }

        private HostEntry CreateEntry(string line)
        {
            HostEntry entry = new HostEntry(line, CommentBox.Text);
            // When editing, the original creation time is kept; new entries get a creation time
            // only in mode 2.
            if (isEditing)
            {
                entry.Created = entries[0].Created;
            }
            else
            {
                entry.Created = (2 != mode) ? (DateTime?)null : DateTime.UtcNow;
            }
            // Outside mode 2 the expiry is not editable, so the first original entry's value is
            // kept; this is null when adding.
            entry.Expires = (2 != mode) ? entries?.FirstOrDefault()?.Expires : GetExpiry();
            return entry;
        }

        private bool DiffersFromFirst(HostEntry item)
        {
            string comment = item.Comment ?? string.Empty;
            string firstComment = entries[0].Comment ?? string.Empty;

            return comment != firstComment;
        }

        private bool DiffersFromText(HostEntry item)
        {
            string comment = item.Comment ?? string.Empty;

            return comment != CommentBox.Text.Trim();
        }

        private void OnExpiryChecked(object sender, RoutedEventArgs args)
        {
            ExpiryPicker.IsEnabled = true;
        }

        private void OnExpiryUnchecked(object sender, RoutedEventArgs args)
        {
            ExpiryPicker.IsEnabled = false;
        }

        private void OnExpiryDateChanged(object sender, EventArgs args)
        {
            // A date change while Save is enabled runs the same path as clicking Save, including
            // validation.
            if (SaveButton.IsEnabled)
            {
                SaveButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private void OnCommentChanged(object sender, TextChangedEventArgs args)
        {
            UpdateCommentState(false);
        }

        private void OnClearComment(object sender, RoutedEventArgs args)
        {
            CommentBox.Clear();
            UpdateCommentState(true);
            CommentBox.Focus();
        }

        private void OnAddressChanged(object sender, TextChangedEventArgs args)
        {
            ValidationText.Text = string.Empty;
            // Any address edit clears the last validation message and enables Save only for
            // non-blank text.
            SaveButton.IsEnabled = !string.IsNullOrWhiteSpace(AddressBox.Text);
            if (null != lookupHost)
            {
                ShowLookupResult();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            if (isEditing)
            {
                // When editing, the window is fitted to the root grid and then sizes its height to
                // the content.
                FitToElement(RootGrid);
                SizeToContent = SizeToContent.Height;
            }
            if (IsMultiple)
            {
                CommentBox.Focus();
            }
            else
            {
                AddressBox.Focus();
            }

            // The lookup runs only in mode 0 for a single existing host; every other dialog skips
            // the subscription and the timer.
            if (!IsDefaultMode || null == lookupHost)
            {
                return;
            }
            MessageHub.Lookup += OnLookup;
            // The timer polls every 5 seconds, and RefreshLookup is also called once so the first
            // result does not wait for a tick.
            lookupTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5.0)
            };
            lookupTimer.Tick += OnLookupTimerTick;
            lookupTimer.Start();
            RefreshLookup();
        }

        private void OnLookupTimerTick(object sender, EventArgs args)
        {
            RefreshLookup();
        }

        private void OnClosed(object sender, EventArgs args)
        {
            // Unsubscribing and setting the timer to null make any reply that is still queued
            // return early in OnLookup.
            MessageHub.Lookup -= OnLookup;
            lookupTimer?.Stop();
            lookupTimer = null;
        }

        private void OnSave(object sender, RoutedEventArgs args)
        {
            if (!ValidateExpiry())
            {
                return;
            }
            if (IsMultiple)
            {
                // In multi-entry mode the dialog closes only if a comment actually changes;
                // otherwise the click does nothing.
                if (HasCommentChanges)
                {
                    CloseWithResult(true);
                }
                return;
            }
            string[] array = AddressBox.Text.Split(
            new char[]
            {
            '\r',
            '\n'
            }, StringSplitOptions.RemoveEmptyEntries);
            // Only the first 10 rejected lines are collected, to keep the error message short.
            string[] invalid = array.Select(part => part.Trim())
                .Where(IsRejectedLine)
                .Take(10)
                .ToArray();

            if (invalid.Any())
            {
                // The error text depends on the mode and is followed by the rejected lines.
                ValidationText.Text = Strings.Localize(IsDefaultMode ? StringDecoder.dna(17626) : StringDecoder.dna(17716)) + StringDecoder.dna(17635) + string.Join(StringDecoder.dna(17633), invalid);
                return;
            }

            CloseWithResult(true);
        }

        private bool IsRejectedLine(string line)
        {
            // Blank lines are not errors; ParsedEntries skips them.
            if (line.Length == 0)
            {
                return false;
            }
            HostEntry entry = new HostEntry(line, null);

            if (entry.IsAcceptable(IsDefaultMode))
            {
                // An entry that passes IsAcceptable is still rejected when the line parses as an
                // IPv6 address but the resulting range does not use IPv6.
                return IPAddress.TryParse(line, out IPAddress parsed)
                    && AddressFamily.InterNetworkV6 == parsed.AddressFamily
                    && !entry.Range.UsesIPv6;
            }

            return true;
        }
    }
}
