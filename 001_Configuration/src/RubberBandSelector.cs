/*
 * Adds Explorer-style marquee selection and right-click behaviour to a ListBox or DataGrid. The
 * constructor hooks mouse-down handlers on the target. A single left press on blank content, or a
 * left press on an item, starts a drag: the owning window captures the mouse and all drag data
 * lives in one SelectionDragState held in m_dragState. Mouse moves and a 50 ms auto-scroll timer
 * feed UpdateSelection, which maps the pointer to a fractional item index, applies the covered
 * index range against the selection taken at drag start, and draws a highlight adorner. Stop
 * undoes all of this and runs on button release, loss of capture, Escape, unload, or any
 * collection change other than an append.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;


namespace Configuration
{
    //
    // This adds to higher-level controls, such as ListBox or DataGrid, the mouse and keyboard interactions that you
    // would expect from a list in a standard Explorer window, such as desirable behaviour when one clicks on blank
    // areas of the list and marquee selections.
    //

    internal sealed class RubberBandSelector
    {
        /// <summary>
        /// Expected to be a ListBox or a DataGrid; SelectedItems casts any other Selector to
        /// DataGrid.
        /// </summary>
        private readonly Selector m_target;
        /// <summary>
        /// Non-null only while a drag is active. Every handler checks it, and Stop clears it first,
        /// so a second Stop returns at once.
        /// </summary>
        private SelectionDragState m_dragState;

        public RubberBandSelector(Selector target)
        {
            this.m_target = target;
            this.m_target.PreviewMouseDown += this.onPreviewMouseDown;
            // Registered with handledEventsToo so that a press the item container already marked
            // handled still reaches onMouseDown and can start an item drag.
            this.m_target.AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(this.onMouseDown), handledEventsToo: true);
            this.m_target.PreviewKeyDown += this.onPreviewKeyDown;
            this.m_target.Unloaded += this.onUnloaded;
        }

        /// <summary>
        /// Raised when the list is clicked with the right button.
        /// The argument is the clicked item (or null if no item was clicked).
        /// </summary>
        public event Action<object> SelectionChanged;

        private IList SelectedItems
        {
            get { return ((this.m_target as ListBox)?.SelectedItems) ?? ((DataGrid)this.m_target).SelectedItems; }
        }

        /// <summary>
        /// A rubber band only makes sense when several items can be selected: ListBox in Multiple
        /// or Extended mode, or DataGrid in Extended mode with full-row units. Any other Selector
        /// gives false.
        /// </summary>
        private bool IsMouseDragEnabled
        {
            get
            {
                ListBox listBox = this.m_target as ListBox;
                if (listBox == null)
                {
                    DataGrid dataGrid = this.m_target as DataGrid;
                    return dataGrid != null
                        && DataGridSelectionMode.Extended == dataGrid.SelectionMode
                        && DataGridSelectionUnit.FullRow == dataGrid.SelectionUnit;
                }
                return SelectionMode.Multiple == listBox.SelectionMode
                    || SelectionMode.Extended == listBox.SelectionMode;
            }
        }

        /// <summary>
        /// Runs in the preview phase for presses on the control and returns true when it consumed
        /// the press. The right button adjusts the selection and raises SelectionChanged. The left
        /// button starts a blank-space drag only for a single click inside the content and outside
        /// any item.
        /// </summary>
        private bool InternalHandleMouseDown(DependencyObject originalSource, Point point, MouseButton mouseButton, ModifierKeys modifierKeys, int clickCount)
        {
            if (!this.IsMouseDragEnabled || ((MouseButton.Left == mouseButton || MouseButton.Right == mouseButton)) == false)
            {
                return false;
            }

            // The items host is found by searching down the target's visual tree, and the scroll
            // content presenter is its nearest ancestor of that type; drag coordinates are
            // relative to that presenter.
            Panel itemsHost = this.FindCorrespondingItemsHost(this.m_target);
            ScrollContentPresenter scrollContentPresenter = FindVisualParent<ScrollContentPresenter>(itemsHost);

            FrameworkElement container = this.FindItemElement(originalSource);
            // The press counts as content only inside the presenter's rendered area and not on
            // scroll bars or headers. For the right button, input controls count as content, so
            // right-clicking a TextBox inside a row still targets that row.
            bool isInsideContent = scrollContentPresenter != null
                && !this.IsEmptySpace(originalSource, MouseButton.Right == mouseButton)
                && (new Rect(scrollContentPresenter.RenderSize)).Contains(this.m_target.TranslatePoint(point, scrollContentPresenter));
            if (MouseButton.Right == mouseButton)
            {
                if (isInsideContent)
                {
                    // Right-click on blank content clears the selection; on an unselected item it
                    // makes that item the only selection; on an already-selected item it keeps the
                    // whole multi-selection.
                    if (container == null)
                    {
                        this.SelectedItems.Clear();
                    }
                    else if (!Selector.GetIsSelected(container))
                    {
                        this.SelectedItems.Clear();
                        Selector.SetIsSelected(container, true);
                    }
                    (container ?? this.m_target).Focus();
                }

                // The argument is the data item behind the container, or null when the press was
                // outside the content or on blank space.
                this.SelectionChanged?.Invoke(!isInsideContent || container == null ? null : this.m_target.ItemContainerGenerator.ItemFromContainer(container));

                return isInsideContent;
            }

            // Double clicks, presses on items and presses outside the content keep normal
            // handling; presses on items reach InternalHandleItemMouseDown later through
            // onMouseDown.
            if (!isInsideContent || container != null || 1 != clickCount)
            {
                return false;
            }
            this.BeginDragging(itemsHost, scrollContentPresenter, this.m_target.TranslatePoint(point, scrollContentPresenter), modifierKeys, null);
            return true;
        }

        /// <summary>
        /// Runs after the control has processed the press on an item. It passes that item's
        /// resulting selection state as forceSelectedValue, so the drag sets every covered item to
        /// match it.
        /// </summary>
        private void InternalHandleItemMouseDown(DependencyObject originalSource, Point point, ModifierKeys modifierKeys)
        {
            if (!this.IsMouseDragEnabled || this.IsEmptySpace(originalSource) || this.FindItemElement(originalSource) == null)
            {
                return;
            }

            Panel itemsHost = this.FindCorrespondingItemsHost(this.m_target);
            ScrollContentPresenter scrollContentPresenter = FindVisualParent<ScrollContentPresenter>(itemsHost);
            if (scrollContentPresenter != null)
            {
                this.BeginDragging(itemsHost, scrollContentPresenter, this.m_target.TranslatePoint(point, scrollContentPresenter), modifierKeys, Selector.GetIsSelected(this.FindItemElement(originalSource)));
            }
        }

        private void BeginDragging(Panel itemsHost, ScrollContentPresenter scrollContent, Point pointInScrollContent, ModifierKeys modifierKeys, bool? forceSelectedValue)
        {
            // Ends any previous drag first so that handlers are never hooked twice.
            this.Stop();

            ScrollViewer itemsScrollViewer = FindVisualParent<ScrollViewer>(scrollContent);
            Window window = Window.GetWindow(this.m_target);

            if (itemsScrollViewer == null || window == null)
            {
                return;
            }

            // StartOffsetX is kept in scrolled-content coordinates so horizontal scrolling does
            // not move the rectangle's anchor. InitialSelection snapshots the selection for Ctrl
            // and Shift combination and for the Escape restore.
            SelectionDragState dragState = new SelectionDragState
            {
                ItemsPanel = itemsHost,
                ContentPresenter = scrollContent,
                ScrollViewer = itemsScrollViewer,
                OwnerWindow = window,
                StartPoint = pointInScrollContent,
                StartOffsetX = pointInScrollContent.X + itemsScrollViewer.HorizontalOffset,
                Modifiers = modifierKeys,
                IsSelectedOnStart = forceSelectedValue,
                InitialSelection = new HashSet<object>(this.SelectedItems.Cast<object>()),
                AutoScrollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) },
            };
            // Fractional start index: pressing a quarter of the way into item 3 gives 3.25.
            dragState.StartIndex = GetLogicalIndexFromPosition(pointInScrollContent.Y, this.GetItemsWithRect(dragState));

            // A blank-space drag focuses the list and, without Ctrl or Shift, clears the selection
            // at once. An item drag leaves the selection the control has just made.
            if (forceSelectedValue == null)
            {
                this.m_target.Focus();
                if ((modifierKeys & (ModifierKeys.Control | ModifierKeys.Shift)) == 0)
                {
                    this.SelectedItems.Clear();
                }
            }

            // The state is set before CaptureMouse so the capture-loss handler added below can see
            // it. If capture fails, or that handler has already ended the drag, everything is torn
            // down again.
            this.m_dragState = dragState;
            dragState.AutoScrollTimer.Tick += this.AutoScrollTimer_Tick;
            ((INotifyCollectionChanged)this.m_target.Items).CollectionChanged += this.Items_CollectionChanged;
            window.AddHandler(Mouse.LostMouseCaptureEvent, new MouseEventHandler(this.MouseDragCaptureEventHandler), true);
            if (!window.CaptureMouse() || Mouse.Captured != window || this.m_dragState == null)
            {
                Stop();
                return;
            }

            // Hooked on the window only after capture succeeds, so moves and the release are seen
            // even when the pointer leaves the list.
            window.PreviewMouseMove += this.Window_PreviewMouseMove;
            window.PreviewMouseLeftButtonUp += this.Window_PreviewMouseLeftButtonUp;
        }

        private void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.m_dragState == null)
            {
                return;
            }
            // A move with the left button already released ends the drag instead of extending it.
            if (e.LeftButton == MouseButtonState.Released)
            {
                Stop();
            }
            else
            {
                this.UpdateSelection(e.GetPosition(this.m_dragState.ContentPresenter));
            }

            e.Handled = true;
        }

        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Stop();
            e.Handled = true;
        }

        /// <summary>
        /// Any capture change that leaves the owner window without capture ends the drag.
        /// </summary>
        private void MouseDragCaptureEventHandler(object sender, MouseEventArgs e)
        {
            if (this.m_dragState != null && Mouse.Captured != this.m_dragState.OwnerWindow)
            {
                Stop();
            }
        }

        /// <summary>
        /// While the pointer is within the presenter's vertical extent the tick does nothing. Above
        /// or below it, each 50 ms tick scrolls one line. The timer only starts once
        /// UpdateSelection has passed the drag threshold.
        /// </summary>
        private void AutoScrollTimer_Tick(object sender, EventArgs e)
        {
            // Stop stops this timer and removes this handler, so no tick runs after m_dragState is
            // cleared.
            Point point = Mouse.GetPosition(this.m_dragState.ContentPresenter);
            if (point.Y >= 0 && point.Y <= this.m_dragState.ContentPresenter.ActualHeight)
            {
                return;
            }

            this.ScrollTowards(point);
        }

        private void ScrollTowards(Point point)
        {
            SelectionDragState d = this.m_dragState;

            // Scroll towards the cursor
            if (point.Y < 0)
            {
                // Only vertical scrolling is done; the horizontal offset is left as it is.
                d.ScrollViewer.LineUp();
            }
            else
            {
                d.ScrollViewer.LineDown();
            }

            // The content moving under the mouse doesn't trigger a mouse move event by itself.
            d.ScrollViewer.UpdateLayout();
            // The unclamped point is passed on; UpdateSelection clamps it to the visible area, so
            // the range extends to the edge item that has just scrolled in.
            this.UpdateSelection(point);
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An append at the end keeps the stored indices valid, so the drag goes on. For
            // example, with a count of 10 after adding 2 items at index 8, 8 < 10 - 2 is false.
            // Any insert earlier in the list, removal, move, replace or reset ends the drag.
            if (e.Action != NotifyCollectionChangedAction.Add || e.NewStartingIndex < this.m_target.Items.Count - e.NewItems.Count)
            {
                Stop();
            }
        }

        //
        // Rectangle selection
        //

        private void UpdateSelection(Point point)
        {
            SelectionDragState dragState = this.m_dragState;
            if (dragState == null)
            {
                return;
            }
            // Nothing happens until the pointer passes the system drag distance on either axis.
            // The enabled timer marks that the threshold was passed, so later small moves still
            // update.
            if (!dragState.AutoScrollTimer.IsEnabled && Math.Abs(point.X - dragState.StartPoint.X) < SystemParameters.MinimumHorizontalDragDistance
              && Math.Abs(point.Y - dragState.StartPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            if (!dragState.AutoScrollTimer.IsEnabled)
            {
                // Without modifiers the selection is cleared here, only once the drag really
                // begins. A plain click on an item therefore keeps the selection the click made.
                if ((dragState.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0)
                {
                    this.SelectedItems.Clear();
                }
                dragState.AutoScrollTimer.Start();
            }

            List<ItemBounds> itemsWithRect = this.GetItemsWithRect(dragState);

            // Keep the point within the visible content.
            point = new Point(Math.Max(0, Math.Min(dragState.ContentPresenter.ActualWidth, point.X)), Math.Max(0, Math.Min(dragState.ContentPresenter.ActualHeight, point.Y)));
            // Example of a downward drag: StartIndex 3.25 and logicalIndex 6.5 give Floor(3.25) =
            // 3 and Ceiling(6.5) - 1 = 6, selecting items 3 to 6. Upward, 3.25 and 1.9 give 1 to
            // 3. The last index is capped at Count - 1.
            double logicalIndex = GetLogicalIndexFromPosition(point.Y, itemsWithRect);
            int firstIndexToSelect = Math.Max(0, (int)Math.Floor(Math.Min(dragState.StartIndex, logicalIndex)));
            int lastIndexToSelect = Math.Min(this.m_target.Items.Count - 1, (int)Math.Ceiling(Math.Max(dragState.StartIndex, logicalIndex)) - 1);

            // The corner's X is converted back through the current horizontal offset. Its Y is
            // recomputed from StartIndex against the current layout, so the rectangle follows
            // vertical scrolling.
            Rect selectionRectangle = new Rect(
                new Point(dragState.StartOffsetX - dragState.ScrollViewer.HorizontalOffset, itemsWithRect.Count == 0 ? dragState.StartPoint.Y : GetPositionFromLastLogicalIndex(dragState.StartIndex, itemsWithRect)),
                point);

            // A blank-space drag whose rectangle lies entirely beside every item horizontally
            // selects nothing; 0 to -1 is an empty range.
            if (dragState.IsSelectedOnStart == null && !itemsWithRect.Any(r => selectionRectangle.Right >= r.Bounds.Left && selectionRectangle.Left <= r.Bounds.Right))
            {
                firstIndexToSelect = 0;
                lastIndexToSelect = -1;
            }

            // Compares the old range [First, LastIndex] with the new one: the first two calls
            // unselect items that left it and the last two select items that entered it, leaving
            // items in both untouched. For example, going from 3–6 to 4–8 unselects 3 and selects
            // 7 and 8.
            this.RunOnContainer(() =>
            {
                this.SelectRange(dragState.First, Math.Min(dragState.LastIndex, firstIndexToSelect - 1), false);
                this.SelectRange(Math.Max(dragState.First, lastIndexToSelect + 1), dragState.LastIndex, false);
                this.SelectRange(firstIndexToSelect, Math.Min(lastIndexToSelect, dragState.First - 1), true);
                this.SelectRange(Math.Max(firstIndexToSelect, dragState.LastIndex + 1), lastIndexToSelect, true);
            });

            dragState.First = firstIndexToSelect;
            dragState.LastIndex = lastIndexToSelect;
            // Item drags draw no rectangle.
            if (dragState.IsSelectedOnStart != null)
            {
                return;
            }

            // The adorner is created on the first update past the threshold. Without an adorner
            // layer no rectangle is shown, but selection still works.
            if (dragState.Adorner == null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(dragState.ContentPresenter);
                if (adornerLayer != null)
                {
                    dragState.Adorner = new SelectionAdorner(dragState.ContentPresenter);
                    adornerLayer.Add(dragState.Adorner);
                }
            }
            // Clipped to the presenter's rendered area. An empty intersection becomes Rect.Empty,
            // which SetHighlight replaces with a zero-size rectangle.
            selectionRectangle.Intersect(new Rect(dragState.ContentPresenter.RenderSize));
            dragState.Adorner?.SetHighlight(selectionRectangle);
        }

        // "from" and "to" are inclusive; nothing is done when "from" comes after "to"
        private void SelectRange(int from, int to, bool newValue)
        {
            for (int i = from; i <= to; ++i)
            {
                this.SelectItem(this.m_target.Items[i], newValue);
            }
        }

        /// <summary>
        /// Decides one item's final state from whether it is in the range (set), whether it was
        /// selected at drag start, and the modifiers. With Ctrl, a blank-space drag toggles (set
        /// XOR previous) and an item drag gives in-range items the start item's state while the
        /// others return to their initial state. With Shift only, the range is added to the initial
        /// selection. With no modifier, exactly the range is selected.
        /// </summary>
        private void SelectItem(object item, bool set)
        {
            SelectionDragState d = this.m_dragState;
            bool previoslySelected = d.InitialSelection.Contains(item);
            bool selectOrUnselect = ((d.Modifiers & ModifierKeys.Control) != 0)
                ? (d.IsSelectedOnStart != null
                    ? (set ? d.IsSelectedOnStart.Value : previoslySelected)
                    : set ^ previoslySelected)
                : (set || ((d.Modifiers & ModifierKeys.Shift) != 0 & previoslySelected));
            // The Contains checks avoid adding duplicates and removing items that are not
            // selected.
            if (selectOrUnselect && !this.SelectedItems.Contains(item))
            {
                this.SelectedItems.Add(item);
            }
            else if (!selectOrUnselect && this.SelectedItems.Contains(item))
            {
                this.SelectedItems.Remove(item);
            }
        }

        /// <summary>
        /// For a HomeEndDataGrid the changes are wrapped in its RunWithSelectionUpdate; for any
        /// other target they run directly.
        /// </summary>
        private void RunOnContainer(Action action)
        {
            if (this.m_target is HomeEndDataGrid dataGrid)
            {
                dataGrid.RunWithSelectionUpdate(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Items from the snapshot that are no longer in Items are skipped.
        /// </summary>
        private void RestoreSelection()
        {
            this.SelectedItems.Clear();
            foreach (object item in this.m_dragState.InitialSelection)
            {
                if (this.m_target.Items.Contains(item))
                {
                    this.SelectedItems.Add(item);
                }
            }
        }

        //
        // Event handlers
        //

        private void onPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The position is relative to the target; InternalHandleMouseDown translates it into
            // presenter coordinates.
            if (this.InternalHandleMouseDown(e.OriginalSource as DependencyObject, e.GetPosition(this.m_target), e.ChangedButton, Keyboard.Modifiers, e.ClickCount))
            {
                e.Handled = true;
            }
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MouseButton.Left == e.ChangedButton && 1 == e.ClickCount)
            {
                this.InternalHandleItemMouseDown(e.OriginalSource as DependencyObject, e.GetPosition(this.m_target), Keyboard.Modifiers);
            }
        }

        private void onPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Escape != e.Key || this.m_dragState == null)
            {
                return;
            }
            // Restore must run before Stop, because RestoreSelection reads m_dragState, which Stop
            // clears.
            this.RunOnContainer(this.RestoreSelection);
            this.Stop();
            e.Handled = true;
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            this.Stop();
        }

        //
        // Utilities
        //

        private void Stop()
        {
            SelectionDragState d = this.m_dragState;
            if (d == null)
            {
                return;
            }
            this.m_dragState = null;

            d.AutoScrollTimer.Tick -= this.AutoScrollTimer_Tick;
            d.AutoScrollTimer.Stop();

            ((INotifyCollectionChanged)this.m_target.Items).CollectionChanged -= this.Items_CollectionChanged;

            if (d.Adorner != null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(d.ContentPresenter);
                if (adornerLayer != null)
                {
                    adornerLayer.Remove(d.Adorner);
                }
            }

            // A new delegate instance works here because delegates compare equal when their target
            // and method match.
            d.OwnerWindow.RemoveHandler(Mouse.LostMouseCaptureEvent, new MouseEventHandler(this.MouseDragCaptureEventHandler));
            d.OwnerWindow.PreviewMouseLeftButtonUp -= this.Window_PreviewMouseLeftButtonUp;
            d.OwnerWindow.PreviewMouseMove -= this.Window_PreviewMouseMove;

            // Capture is released only if the window still holds it, as it does not when Stop
            // comes from the capture-loss handler.
            if (d.OwnerWindow.IsMouseCaptured)
            {
                d.OwnerWindow.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Walks up from the hit element to the target. It returns the first DataGridRow or
        /// ListBoxItem whose owning ItemsControl is this target, so containers of nested lists are
        /// passed over.
        /// </summary>
        private FrameworkElement FindItemElement(DependencyObject referenceElement)
        {
            while (referenceElement != null && referenceElement != this.m_target)
            {
                if (referenceElement is DataGridRow || referenceElement is ListBoxItem)
                {
                    if (ItemsControl.ItemsControlFromItemContainer(referenceElement) == this.m_target)
                    {
                        return (FrameworkElement)referenceElement;
                    }
                }
                referenceElement = GetParent(referenceElement);
            }
            return null;
        }

        /// <summary>
        /// Scroll bars, thumbs and grid headers always count; buttons, text boxes, password boxes,
        /// combo boxes and hyperlinks count only when ignoreInputControls is false. Reaching the
        /// target or a null parent gives false.
        /// </summary>
        private bool IsEmptySpace(DependencyObject referencePoint, bool ignoreInputControls = false)
        {
            while (referencePoint != null && referencePoint != this.m_target)
            {
                if (referencePoint is ScrollBar || referencePoint is Thumb || referencePoint is DataGridColumnHeader || referencePoint is DataGridRowHeader)
                {
                    return true;
                }
                if (!ignoreInputControls
                    && (referencePoint is ButtonBase || referencePoint is TextBoxBase || referencePoint is PasswordBox || referencePoint is ComboBox || referencePoint is Hyperlink))
                {
                    return true;
                }
                referencePoint = GetParent(referencePoint);
            }
            return false;
        }

        /// <summary>
        /// Content elements such as Hyperlink are not Visuals, so their logical parent is used.
        /// Visuals use their visual parent, and anything else yields null.
        /// </summary>
        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child is FrameworkContentElement)
            {
                return (child as FrameworkContentElement).Parent;
            }
            else
            {
                if (child is Visual)
                {
                    return VisualTreeHelper.GetParent(child);
                }
                return null;
            }
        }

        /// <summary>
        /// The starting object itself is tested first.
        /// </summary>
        private static T FindVisualParent<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            DependencyObject currentObject = dependencyObject;
            while (currentObject != null)
            {
                if (currentObject is T foundParent)
                {
                    return foundParent;

                }
                currentObject = GetParent(currentObject);
            }

            return null;
        }

        /// <summary>
        /// Depth-first search for a panel that is an items host owned by this target, so the hosts
        /// of nested ItemsControls are skipped.
        /// </summary>
        private Panel FindCorrespondingItemsHost(DependencyObject referenceObject)
        {
            if (referenceObject is Panel panel && panel.IsItemsHost && ItemsControl.GetItemsOwner(panel) == this.m_target)
            {
                return panel;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(referenceObject); i++)
            {
                var child = VisualTreeHelper.GetChild(referenceObject, i);
                if (this.FindCorrespondingItemsHost(child) is Panel foundHost)
                {
                    return foundHost;
                }
            }

            return null;
        }

        private sealed class ItemBounds
        {
            public int Index;
            /// <summary>
            /// Position and size in ScrollContentPresenter coordinates.
            /// </summary>
            public Rect Bounds;
        }

        private sealed class SelectionDragState
        {
            public Panel ItemsPanel;
            public ScrollContentPresenter ContentPresenter;
            public ScrollViewer ScrollViewer;
            public Window OwnerWindow;
            public Point StartPoint;
            public double StartOffsetX;
            public double StartIndex;
            public ModifierKeys Modifiers;
            public bool? IsSelectedOnStart; // null when dragging started on blank space
            public HashSet<object> InitialSelection;
            public DispatcherTimer AutoScrollTimer;
            public SelectionAdorner Adorner;
            /// <summary>
            /// The range currently applied by UpdateSelection; the initial 0 to -1 is empty.
            /// </summary>
            public int First;
            public int LastIndex = -1;
        }

        /// <summary>
        /// Draws the marquee with one child control that is arranged to the highlight rectangle.
        /// Hit testing is off, so mouse input still goes to the list beneath.
        /// </summary>
        private sealed class SelectionAdorner : Adorner
        {
            public SelectionAdorner(UIElement adornedElement) : base(adornedElement)
            {
                this.IsHitTestVisible = false;
                this.AddVisualChild(this.m_canvas);
                this.ClipToBounds = true;
                this.AddLogicalChild(this.m_canvas);
            }

            public void SetHighlight(Rect rect)
            {
                // Rect.Empty has negative-infinity size and cannot be measured, so it becomes a
                // zero rectangle at the origin.
                this.m_selectionRectangle = rect.IsEmpty ? new Rect() : rect;
                this.InvalidateMeasure();
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return this.m_canvas;
            }

            /// <summary>
            /// The child is measured to the rectangle's size and placed at it in ArrangeOverride,
            /// while the adorner itself takes the whole adorned size. InvalidateMeasure in
            /// SetHighlight triggers both steps.
            /// </summary>
            protected override Size MeasureOverride(Size constraint)
            {
                this.m_canvas.Measure(this.m_selectionRectangle.Size);
                return this.AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                this.m_canvas.Arrange(this.m_selectionRectangle);
                return finalSize;
            }

            private Rect m_selectionRectangle;
            private readonly PlaceholderControl m_canvas = new PlaceholderControl();
        }

        /// <summary>
        /// Only realized containers in the panel are seen. Containers with no index or zero height
        /// are skipped, and the result is sorted by item index.
        /// </summary>
        private List<ItemBounds> GetItemsWithRect(SelectionDragState dragState)
        {
            var toReturn = new List<ItemBounds>();
            foreach (UIElement child in dragState.ItemsPanel.Children)
            {
                int index = this.m_target.ItemContainerGenerator.IndexFromContainer(child);
                if (index < 0)
                {
                    continue;
                }
                Size size = child.RenderSize;
                if (size.Height <= 0)
                {
                    continue;
                }
                toReturn.Add(new ItemBounds { Index = index, Bounds = new Rect(child.TranslatePoint(default(Point), dragState.ContentPresenter), child.RenderSize) });
            }
            return toReturn.OrderBy(r => r.Index).ToList();
        }

        /// <summary>
        /// Uses the first item whose bottom is at or below y, or the last item, and adds the
        /// fractional offset into it. For item 5 with top 100 and height 20, y = 115 gives 5.75.
        /// Points above the first item give less than its index.
        /// </summary>
        private static double GetLogicalIndexFromPosition(double yLocation, List<ItemBounds> itemsWithRect)
        {
            if (!itemsWithRect.Any())
            {
                return 0;
            }
            ItemBounds firstRectIntersecting = itemsWithRect.FirstOrDefault(r => yLocation <= r.Bounds.Bottom) ?? itemsWithRect.Last();
            return firstRectIntersecting.Index + (yLocation - firstRectIntersecting.Bounds.Top) / firstRectIntersecting.Bounds.Height;
        }

        /// <summary>
        /// Inverse of GetLogicalIndexFromPosition: 5.75 with item 5 at top 100 and height 20 gives
        /// 115. When the start item is scrolled out, the result is extrapolated from the nearest
        /// realized item and can lie outside the visible area.
        /// </summary>
        private static double GetPositionFromLastLogicalIndex(double logicalIndex, List<ItemBounds> itemsWithRect)
        {
            if (!itemsWithRect.Any())
            {
                return 0;
            }
            ItemBounds associatedRectangle = itemsWithRect.FirstOrDefault(r => logicalIndex < r.Index + 1) ?? itemsWithRect.Last();
            return associatedRectangle.Bounds.Top + (logicalIndex - associatedRectangle.Index) * associatedRectangle.Bounds.Height;
        }
    }
}
