/*
 * A user control that lets the user edit a date as text, using the current culture's short date
 * pattern with a fixed suffix, and pick it from a popup calendar. SelectedDate parses and formats
 * Text through DateFormat. ParseSegments turns that same pattern into a regex that finds each
 * year, month, day, hour and minute field in the current text as a FormatSegment. The click,
 * arrow, Home/End and wheel handlers use those positions to select a field, move between fields,
 * or step the date by one unit of the selected field. The popup opens from the button, F4 or
 * Alt+Down; picking a day or pressing Enter writes the date back and keeps the time of day, while
 * Enter in the text box raises DateChanged. skipNextToggle keeps the button click that follows a
 * press over the button, while the popup is open, from reopening it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Configuration
{
    /// <summary>
    /// Interaction logic for CalendarTextBox.xaml
    /// </summary>
    internal sealed partial class DatePicker : UserControl
    {
        /// <summary>
        /// Set true when a left press reaching the popup lands over the calendar button, so the
        /// click that follows is swallowed instead of reopening the popup. It is cleared by
        /// ToggleCalendar, by that swallowed click, and when the pointer leaves the button.
        /// </summary>
        private bool skipNextToggle;

        /// <summary>
        /// Raised only from ProcessKey, when Return is pressed in the text box with no modifiers;
        /// calendar commits, arrow keys and wheel steps change the text without raising it.
        /// </summary>
        public event EventHandler DateChanged;

        public DatePicker()
        {
            this.InitializeComponent();

            // The tooltip shows the raw pattern so the user can see the expected input layout.
            this.DateTextBox.ToolTip = this.DateFormat;

            this.HookEvents();
        }

        /// <summary>
        /// Parsing, formatting and field detection all use this one pattern, so changing it changes
        /// accepted input, displayed text and field positions together.
        /// </summary>
        private string DateFormat
        {
            get
            {
                return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + "年月日";
            }
        }

        public string Text
        {
            get
            {
                return this.DateTextBox.Text;
            }

            set
            {
                // A null value is stored as empty text, so SelectedDate can trim Text without a
                // null check.
                this.DateTextBox.Text = value ?? string.Empty;
            }
        }

        public DateTime? SelectedDate
        {
            get
            {
                DateTime dateValue;
                // The trimmed text must match the pattern exactly; anything else yields null,
                // which disables the click, arrow, Home/End and wheel handling below.
                if (!DateTime.TryParseExact(this.Text.Trim(), this.DateFormat, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out dateValue))
                {
                    return null;
                }

                return dateValue;
            }

            set
            {
                // A null value clears the text.
                this.Text = value != null ? value.GetValueOrDefault().ToString(this.DateFormat, CultureInfo.CurrentCulture) : string.Empty;
            }
        }

        private void HookEvents()
        {
            this.CalendarButton.Click += this.OnCalendarButtonClick;
            // Passing true makes the handler run even when the calendar's own parts have already
            // marked the mouse-up as handled, which is needed to notice day clicks.
            this.PopupCalendar.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.CalendarMouseUp), true);
            this.Unloaded += (sender, args) => this.CalendarPopup.IsOpen = false;
            // A preview handler runs before the TextBox places its caret, so the field selection
            // made on click is not overwritten.
            this.DateTextBox.PreviewMouseLeftButtonDown += this.HandleTextMouseDown;
            // Hooked on the whole control, but HandleMouseWheel acts only while the text box has
            // keyboard focus.
            this.PreviewMouseWheel += this.HandleMouseWheel;
            this.DateTextBox.GotKeyboardFocus += this.OnTextFocused;
            this.DateTextBox.PreviewKeyDown += this.HandleTextKeyDown;
            this.PopupCalendar.PreviewKeyDown += this.CalendarKeyDown;
            this.IsEnabledChanged += (sender, args) =>
            {
                if (!this.IsEnabled)
                    this.CalendarPopup.IsOpen = false;
            };
            this.CalendarPopup.Closed += (sender, args) =>
            {
                // Focus returns to the text box only when it was inside the calendar, so closing
                // the popup by clicking elsewhere does not pull focus back.
                if (this.IsEnabled && this.IsVisible && this.PopupCalendar.IsKeyboardFocusWithin)
                {
                    this.DateTextBox.Focus();
                    this.SelectCurrentSegment();
                }
            };
            this.CalendarPopup.PreviewMouseLeftButtonDown +=
                (sender, args) => this.skipNextToggle = this.CalendarButton.InputHitTest(args.GetPosition(this.CalendarButton)) != null;
            // Focusing the calendar on open lets CalendarKeyDown receive the keys.
            this.CalendarPopup.Opened += (sender, args) => this.PopupCalendar.Focus();
            this.CalendarButton.MouseLeave += (sender, args) => this.skipNextToggle = false;
        }

        /// <summary>
        /// Closes the popup if it is open; otherwise loads the date part of the parsed text into
        /// the calendar in month view, showing today when the text does not parse.
        /// </summary>
        private void ToggleCalendar()
        {
            if (!this.IsEnabled)
            {
                return;
            }

            this.skipNextToggle = false;

            if (this.CalendarPopup.IsOpen)
            {
                this.CalendarPopup.IsOpen = false;

                return;
            }

            var dateTimeValue = SelectedDate?.Date;
            this.PopupCalendar.DisplayMode = CalendarMode.Month;
            this.PopupCalendar.SelectedDate = dateTimeValue;
            this.PopupCalendar.DisplayDate = dateTimeValue ?? DateTime.Today;
            this.CalendarPopup.IsOpen = true;
        }

        /// <summary>
        /// 输入框上的按键事件
        /// </summary>
        /// <param name="sender">输入框</param>
        /// <param name="e">按键参数</param>
        private void HandleTextKeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so this is
            // what lets Alt+Down be recognised.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // The OR keeps a Handled flag that an earlier handler set.
            e.Handled |= this.ProcessKey(key, Keyboard.Modifiers);
        }

        /// <summary>
        /// 输入框相关按键操作
        /// </summary>
        /// <param name="key">按键</param>
        /// <param name="modifiers">修饰键</param>
        private bool ProcessKey(Key key, ModifierKeys modifiers)
        {
            if (!this.IsEnabled)
                return false;
            if (IsToggleKey(key, modifiers))
            {
                // 展开下拉日历
                this.ToggleCalendar();

                return true;
            }

            // After the toggle keys, any modifier leaves the key to the TextBox, so combinations
            // such as Shift+arrows keep their normal editing behaviour.
            if (modifiers != ModifierKeys.None)
                return false;

            // With no DateChanged subscriber, Return falls through, matches nothing below and
            // stays unhandled.
            if (Key.Return == key)
            {
                // 回车，文本确认
                if (this.DateChanged != null)
                {
                    this.DateChanged.Invoke(this, EventArgs.Empty);

                    return true;
                }
            }

            // The remaining keys act only when the text parses as a date.
            var curDate = this.SelectedDate;
            if (curDate == null)
            {
                return false;
            }

            if (Key.Up == key || Key.Down == key)
            {
                // 向上向下箭头键
                this.AdjustSegment(Key.Up == key ? 1 : -1);

                return true;
            }

            if (Key.Left == key || Key.Right == key)
            {
                // 向左向右移动日期输入框
                this.MoveSegment(Key.Right == key ? 1 : -1);

                return true;
            }

            if (Key.Home == key || Key.End == key)
            {
                var fields = this.ParseSegments(curDate.GetValueOrDefault());
                // If ParseSegments fails the list is empty and End yields -1; SelectSegment
                // returns early on an empty list.
                this.SelectSegment(fields, Key.Home == key ? 0 : fields.Count - 1);

                return true;
            }

            // 返回true代表已处理过键盘消息，阻止键盘响应事件的传播
            return false;
        }

        /// <summary>
        /// 判断当前按键是否需要展示日历
        /// </summary>
        /// <param name="key">当前按键</param>
        /// <param name="modifiers">快捷键组合</param>
        private static bool IsToggleKey(Key key, ModifierKeys modifiers)
        {
            // F4 alone or Alt+Down opens or closes the calendar.
            if (Key.F4 == key && modifiers == ModifierKeys.None)
                return true;

            return (Key.Down == key && ModifierKeys.Alt == modifiers);
        }

        /// <summary>
        /// 输入框上的鼠标按下事件
        /// </summary>
        /// <param name="sender">输入框</param>
        /// <param name="e">鼠标事件</param>
        private void HandleTextMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click with modifiers, or on text that does not parse, keeps the TextBox's default
            // caret behaviour.
            if (Keyboard.Modifiers != ModifierKeys.None || SelectedDate == null)
                return;

            var dateTimeValue = SelectedDate.GetValueOrDefault();

            var items = this.ParseSegments(dateTimeValue);
            if (items.Count == 0)
                return;

            // With snapToText true the nearest character index is returned even when the pointer
            // is past the end of the text.
            var cursorCharIndex = this.DateTextBox.GetCharacterIndexFromPoint(e.GetPosition(this.DateTextBox), true);

            this.DateTextBox.Focus();

            this.SelectSegment(items, FindSegmentIndex(items, cursorCharIndex));

            // Marking the event handled stops the TextBox from moving the caret and discarding the
            // selection just made.
            e.Handled = true;
        }

        /// <summary>
        /// 鼠标滚动事件
        /// </summary>
        /// <param name="sender">事件派发源</param>
        /// <param name="e">鼠标参数</param>
        private void HandleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!this.IsEnabled || !this.DateTextBox.IsKeyboardFocused || e.Delta == 0 || Keyboard.Modifiers != ModifierKeys.None || SelectedDate == null)
            {
                return;
            }

            // Math.Sign turns any delta, such as 120 per notch, into a single step of +1 or -1.
            this.AdjustSegment(Math.Sign(e.Delta));
            e.Handled = true;
        }

        /// <summary>
        /// 得到焦点的后续事件
        /// </summary>
        /// <param name="sender">事件派发源</param>
        /// <param name="e">键盘焦点事件参数</param>
        private void OnTextFocused(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.SelectCurrentSegment();
        }

        /// <summary>
        /// Selects the whole field containing the caret; unparsable text leaves the selection
        /// unchanged.
        /// </summary>
        private void SelectCurrentSegment()
        {
            var dateTimeValue = SelectedDate;
            if (dateTimeValue == null)
            {
                return;
            }

            var items = this.ParseSegments(dateTimeValue.Value);

            this.SelectSegment(items, FindSegmentIndex(items, this.DateTextBox.SelectionStart));
        }

        /// <summary>
        /// 调整日期输入框内容
        /// </summary>
        /// <param name="direction">偏移方向</param>
        private void AdjustSegment(int direction)
        {
            // Steps the field under the caret by one unit in the given direction, then reselects
            // that field.
            var dateTimeValue = SelectedDate;
            if (dateTimeValue == null)
            {
                return;
            }

            var items = this.ParseSegments(dateTimeValue.Value);

            var idx = FindSegmentIndex(items, this.DateTextBox.SelectionStart);
            // -1 means ParseSegments found no fields.
            if (idx < 0)
            {
                return;
            }

            var firstItem = items[idx];

            var calendar = CultureInfo.CurrentCulture.DateTimeFormat.Calendar;

            var newDateValue = dateTimeValue.GetValueOrDefault();

            try
            {
                // Year, month and day steps go through the culture's calendar; with the Gregorian
                // calendar, Jan 31 plus one month becomes the last day of February. Other format
                // letters leave the value unchanged, but it is still written back.
                switch (firstItem.Format)
                {
                    case 'M':
                        newDateValue = calendar.AddMonths(dateTimeValue.Value, direction);
                        break;
                    case 'd':
                        newDateValue = calendar.AddDays(dateTimeValue.Value, direction);
                        break;
                    case 'y':
                        newDateValue = calendar.AddYears(dateTimeValue.Value, direction);
                        break;
                    case 'm':
                        newDateValue = dateTimeValue.Value.AddMinutes(direction);
                        break;
                    case 'H':
                        newDateValue = dateTimeValue.Value.AddHours(direction);
                        break;
                }

                this.SelectedDate = newDateValue;
            }
            catch (ArgumentException)
            {
                return;
            }

            // The text is parsed again because field widths can change, for example a one-letter
            // day going from 9 to 10, so the positions are recomputed before the same index is
            // selected.
            this.SelectSegment(this.ParseSegments(this.SelectedDate.Value), idx);
        }

        /// <summary>
        /// 选中指定的输入框
        /// </summary>
        /// <param name="items">特定输入框及其索引</param>
        /// <param name="idx">输入框索引</param>
        private void SelectSegment(List<FormatSegment> items, int idx)
        {
            if (items.Count == 0)
                return;

            // The index is clamped to [0, Count - 1], so moving past either end stays on the edge
            // field, and -1 from FindIndex selects the first field.
            var firstItem = items[Math.Max(0, Math.Min(items.Count - 1, idx))];

            this.DateTextBox.Select(firstItem.StartIndex, firstItem.Length);
        }

        /// <summary>
        /// 找到日期输入框中当前光标所在输入字段的索引
        /// </summary>
        /// <param name="items">日期输入框各格式字段</param>
        /// <param name="cursorIndex">光标位置</param>
        private static int FindSegmentIndex(List<FormatSegment> items, int cursorIndex)
        {
            // 光标位置确定光标所在日期输入框字段
            for (var i = 0; i < items.Count; ++i)
            {
                var item = items[i];
                // Returns the first field whose end lies past the cursor, so a cursor on a
                // separator goes to the next field. For text "2024/5/7" with fields at 0–4, 5–6
                // and 7–8, a cursor at 4 gives index 1. A cursor past every field gives the last
                // index, and an empty list gives -1.
                if (cursorIndex < item.StartIndex + item.Length)
                    return i;
            }

            return items.Count - 1;
        }

        /// <summary>
        /// 调整焦点聚焦的输入框
        /// </summary>
        /// <param name="offset">偏移向量</param>
        private void MoveSegment(int offset)
        {
            var dateTimeValue = SelectedDate;
            if (dateTimeValue == null)
            {
                return;
            }

            var fields = this.ParseSegments(dateTimeValue.Value);

            // The result may fall outside the list; SelectSegment clamps it.
            var i = FindSegmentIndex(fields, this.DateTextBox.SelectionStart) + offset;

            this.SelectSegment(fields, i);
        }

        /// <summary>
        /// 寻找所有日期输入框
        /// </summary>
        /// <param name="dateTimeValue">日期值</param>
        private List<FormatSegment> ParseSegments(DateTime dateTimeValue)
        {
            var formatters = new List<char>();
            var pattern = new StringBuilder(@"");
            // The pattern is split into quoted literals, field letter runs with an optional '%'
            // prefix, and runs of other characters.
            foreach (Match match in Regex.Matches(this.DateFormat, ("'[^']*'|%?[dMyHms]+|[^dMyHms%']+")))
            {
                var item = match.Value;

                // A leading '%' marks a one-letter custom specifier, so the field letter is the
                // character after it; quoted literals start with a quote and fall to the default
                // case.
                char formatter = '%' == item[0] ? item[1] : item[0];
                bool isField;
                switch (formatter)
                {
                    case 'H':
                    case 'M':
                    case 'd':
                    case 'm':
                    case 'y':
                        isField = true;
                        break;
                    default:
                        isField = false;
                        break;
                }

                if (!isField)
                {
                    // A one-character format string would be read as a standard format specifier,
                    // so '%' is added; formatting the token also renders quoted literals, without
                    // their quotes, and literal characters.
                    var literal = dateTimeValue.ToString(item.Length == 1 ? "%" + item : item, CultureInfo.CurrentCulture);
                    // Regex.Escape writes a space as "\ ", which is turned into \s* so any amount
                    // of whitespace matches.
                    pattern.Append(Regex.Escape(literal).Replace("\\ ", "\\s*"));
                }
                else
                {
                    var fieldLength = item.TrimStart('%').Length;
                    var numeric = formatter == 'H' || formatter == 'm' || formatter == 'y';

                    // Numeric fields match 1 to N characters, or 1 to 2 for a single letter:
                    // "yyyy" gives .{1,4} and "M" gives .{1,2}. Month or day names such as "MMMM"
                    // use the lazy .+? instead.
                    var suffix = (numeric || fieldLength <= 2)
                        ? (fieldLength == 1 ? ".{1,2}" : ".{1," + fieldLength + "}")
                        : ".+?";
                    pattern.Append('(').Append(suffix).Append(')');
                    formatters.Add(formatter);
                }

                // Optional whitespace is allowed after every token.
                pattern.Append("\\s*");
            }

            pattern.Append('$');

            // The regex runs on the current text, not on a formatted value, so positions match
            // what the user sees, including unpadded input; the date value only renders literal
            // tokens.
            var match1 = Regex.Match(this.Text, pattern.ToString(), RegexOptions.IgnoreCase);
            var list = new List<FormatSegment>();
            if (!match1.Success)
            {
                // A failed match returns an empty list, which every caller treats as nothing to
                // select.
                return list;
            }

            for (var index = 0; index < formatters.Count; ++index)
            {
                // Group 0 is the whole match, so field groups start at 1 and follow the order of
                // formatters.
                var group = match1.Groups[index + 1];
                list.Add(new FormatSegment(formatters[index], group.Index, group.Length));
            }

            return list;
        }

        /// <summary>
        /// 按钮点击
        /// </summary>
        /// <param name="sender">事件派发源</param>
        /// <param name="e">路由事件参数</param>
        private void OnCalendarButtonClick(object sender, RoutedEventArgs e)
        {
            // Swallows the click that follows a press over the button while the popup was open, so
            // that press only closes the popup.
            if (this.skipNextToggle)
            {
                this.skipNextToggle = false;
                return;
            }

            this.ToggleCalendar();
        }

        /// <summary>
        /// 键盘按键事件
        /// </summary>
        /// <param name="sender">事件派发源</param>
        /// <param name="e">按键参数</param>
        private void CalendarKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // The same keys that opened the calendar close it again.
            if (IsToggleKey(key, Keyboard.Modifiers))
            {
                this.ToggleCalendar();
                e.Handled = true;
            }
            else if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }
            else if (Key.Return == key && PopupCalendar.DisplayMode == CalendarMode.Month)
            {
                this.CommitCalendarSelection();
                e.Handled = true;
            }
            else if (Key.Escape == key)
            {
                // Escape closes without committing and returns to the text field under the caret.
                this.CalendarPopup.IsOpen = false;
                this.DateTextBox.Focus();
                this.SelectCurrentSegment();
                e.Handled = true;
            }
        }

        /// <summary>
        /// 鼠标松开事件
        /// </summary>
        /// <param name="sender">事件按键源</param>
        /// <param name="e">鼠标事件参数</param>
        private void CalendarMouseUp(object sender, MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as DependencyObject;
            // Walks up the visual parents from the clicked element to find a day button; clicks
            // elsewhere end when the parent is null. Blacked-out days are ignored.
            while (element is Visual)
            {
                var calendarDayButton = element as CalendarDayButton;
                if (calendarDayButton != null)
                {
                    if (!calendarDayButton.IsBlackedOut)
                    {
                        this.CommitCalendarSelection();
                    }

                    break;
                }

                element = VisualTreeHelper.GetParent(element);
            }
        }

        /// <summary>
        /// Combines the calendar's day with the time of day of the current text, or with the
        /// current time when the text does not parse. For example, a value on the 3rd at 14:30 with
        /// the 5th picked becomes the 5th at 14:30.
        /// </summary>
        private void CommitCalendarSelection()
        {
            DateTime dateTimeValue;
            if (this.PopupCalendar.SelectedDate == null)
            {
                return;
            }

            dateTimeValue = this.PopupCalendar.SelectedDate.GetValueOrDefault();
            var date = dateTimeValue.Date;
            dateTimeValue = this.SelectedDate ?? DateTime.Now;
            this.SelectedDate = (date + dateTimeValue.TimeOfDay);
            // Focus moves to the text box before the popup closes, so the Closed handler no longer
            // sees focus inside the calendar and does not override the day selection made below.
            this.DateTextBox.Focus();
            this.CalendarPopup.IsOpen = false;
            var items = this.ParseSegments(SelectedDate.Value);
            this.SelectSegment(items, items.FindIndex(f => f.Format == 'd'));
        }

        /// <summary>
        /// The format letter, start offset and length in Text of one field matched by
        /// ParseSegments.
        /// </summary>
        private readonly struct FormatSegment
        {
            private readonly char formatChar;
            private readonly int startIndex;
            private readonly int length;

            /// <summary>
            /// 构建日期格式化显示字段
            /// </summary>
            /// <param name="formatter">格式化字符</param>
            public FormatSegment(char formatter, int start, int length)
            {
                this.formatChar = formatter;
                this.startIndex = start;
                this.length = length;
            }

            public char Format => formatChar;

            public int StartIndex => startIndex;

            public int Length => length;
        }
    }
}
