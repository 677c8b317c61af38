/*
 * A DataGrid subclass that makes Home and End (without Ctrl) move to the first or last row in its
 * first visible column. It also exposes a selector's SelectionChanged event as ItemNotified and
 * runs actions inside a selected-items update batch.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Configuration {
    internal sealed class HomeEndDataGrid : DataGrid {

        private readonly RubberBandSelector selector;

        public HomeEndDataGrid() {
            selector = new RubberBandSelector(this);
        }

        /// <summary>
        /// Subscriptions pass straight through to the selector's SelectionChanged, so the handlers
        /// are stored on the selector, not on this grid.
        /// </summary>
        public event Action<object> ItemNotified {

            add {
                selector.SelectionChanged += value;
            }

            remove {
                selector.SelectionChanged -= value;
            }
        }
        /// <summary>
        /// The finally block closes the update batch even if the action throws.
        /// </summary>
        public void RunWithSelectionUpdate(Action action) {
            BeginUpdateSelectedItems();
            try {
                action();
            } finally {
                EndUpdateSelectedItems();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            // Ctrl+Home/End, any other key, and an empty grid all get the default handling
            // unchanged.
            if ((Key.Home != e.Key && Key.End != e.Key) || (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control || Items.Count == 0) {
                base.OnKeyDown(e);
                return;
            }
            // Picks the visible column with the lowest DisplayIndex, so reordered columns are
            // respected; it is null when every column is hidden.
            var firstColumn = Columns.Where(c => c.Visibility == System.Windows.Visibility.Visible).OrderBy(c => c.DisplayIndex).FirstOrDefault();
            if ((object)firstColumn == null) {
                base.OnKeyDown(e);
                return;
            }
            var targetItem = Items[(Key.Home == e.Key) ? 0 : Items.Count - 1];
            var canSelectMultiple = CanSelectMultipleItems;
            // This is captured before CurrentCell is reassigned below.
            var noCurrentItem = (CurrentItem == null || !Items.Contains(CurrentItem));
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) {
                UnselectAll();
            }
            CurrentCell = new DataGridCellInfo(targetItem, firstColumn);
            ScrollIntoView(targetItem, firstColumn);
            try {
                // When there was no prior current item, multi-selection is switched off only for
                // the base call and restored in the finally block.
                if (noCurrentItem) {
                    CanSelectMultipleItems = false;
                }
                base.OnKeyDown(e);
            } finally {
                CanSelectMultipleItems = canSelectMultiple;
            }
        }
    }
}
