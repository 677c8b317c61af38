/*
 * Tab panel that sets two attached bool flags on its visible TabItems after every arrange pass.
 * LastInRow marks the rightmost tab of each visual row. SelectedRow marks every tab on the same
 * row as the selected tab. Rows are found from each tab's top-left position relative to the panel,
 * and Y values within half a unit count as one row. Styles can bind to these flags. Collapsed or
 * hidden tabs are not touched and keep their earlier values.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;

namespace Configuration
{
    // Marks the last tab of each row and the tabs in the selected tab's row
    internal sealed class TabRowPanel : System.Windows.Controls.Primitives.TabPanel
    {
        /// <summary>
        /// Both attached properties default to false, so a tab with no flag set reads as neither
        /// last nor on the selected row.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LastInRowProperty = System.Windows.DependencyProperty.RegisterAttached(StringDecoder.dna(11700), typeof(bool), typeof(TabRowPanel), new System.Windows.FrameworkPropertyMetadata(false));
        public static readonly System.Windows.DependencyProperty SelectedRowProperty = System.Windows.DependencyProperty.RegisterAttached(StringDecoder.dna(11608), typeof(bool), typeof(TabRowPanel), new System.Windows.FrameworkPropertyMetadata(false));

        public static bool GetLastInRow(System.Windows.DependencyObject element)
        {
            return (bool)element.GetValue(LastInRowProperty);
        }

        public static void SetLastInRow(System.Windows.DependencyObject element, bool value)
        {
            element.SetValue(LastInRowProperty, value);
        }

        public static bool GetSelectedRow(System.Windows.DependencyObject element)
        {
            return (bool)element.GetValue(SelectedRowProperty);
        }

        public static void SetSelectedRow(System.Windows.DependencyObject element, bool value)
        {
            element.SetValue(SelectedRowProperty, value);
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // Flags are computed after the base arrange, because the row logic reads the positions
            // that arrange has just set.
            var result = base.ArrangeOverride(finalSize);
            UpdateRowFlags();
            return result;
        }

        private void UpdateRowFlags()
        {
            var visibleTabs = InternalChildren.OfType<System.Windows.Controls.TabItem>().Where(tab => tab.Visibility == System.Windows.Visibility.Visible).ToList();
            foreach (var tab in visibleTabs)
            {
                // Reset first, so a tab that moved to another row or lost selection does not keep
                // a stale flag.
                SetFlag(tab, LastInRowProperty, false);
                SetFlag(tab, SelectedRowProperty, false);
            }
            if (visibleTabs.Count == 0)
            {
                return;
            }
            foreach (var row in GroupRows(visibleTabs))
            {
                // The tab with the largest X in a row is the rightmost one and gets LastInRow.
                var lastTab = row.OrderBy(GetX).LastOrDefault();
                if (lastTab != null)
                {
                    SetFlag(lastTab, LastInRowProperty, true);
                }
            }
            var selectedTab = visibleTabs.FirstOrDefault(tab => tab.IsSelected);
            if (selectedTab == null)
            {
                return;
            }
            var selectedY = GetY(selectedTab);
            // Every visible tab whose Y is within 0.5 of the selected tab's Y joins its row, using
            // the same tolerance as GroupRows.
            foreach (var tab in visibleTabs.Where(item => AreClose(GetY(item), selectedY)))
            {
                SetFlag(tab, SelectedRowProperty, true);
            }
        }

        private List<List<System.Windows.Controls.TabItem>> GroupRows(List<System.Windows.Controls.TabItem> tabs)
        {
            var rows = new List<List<System.Windows.Controls.TabItem>>();
            foreach (var tab in tabs.OrderBy(GetY).ThenBy(GetX))
            {
                // Each tab is compared with the first tab of each existing row, not the last one,
                // so drift does not chain. With Y values 0, 0.4 and 0.8, the first two share a
                // row, but 0.8 is 0.8 from 0 and starts a new row.
                var row = rows.FirstOrDefault(existing => AreClose(GetY(existing[0]), GetY(tab)));
                if (row == null)
                {
                    row = new List<System.Windows.Controls.TabItem>();
                    rows.Add(row);
                }
                row.Add(tab);
            }
            return rows;
        }

        private double GetX(System.Windows.Controls.TabItem tab)
        {
            // Translating the tab's origin into panel coordinates gives its top-left offset inside
            // the panel.
            return tab.TranslatePoint(new System.Windows.Point(0, 0), this).X;
        }

        private double GetY(System.Windows.Controls.TabItem tab)
        {
            return tab.TranslatePoint(new System.Windows.Point(0, 0), this).Y;
        }

        private static bool AreClose(double first, double second)
        {
            return Math.Abs(first - second) < 0.5;
        }

        private static void SetFlag(System.Windows.DependencyObject element, System.Windows.DependencyProperty property, bool value)
        {
            // An unchanged value is skipped, so a tab left at the default false never gets a
            // stored local value and no change notification fires.
            if ((bool)element.GetValue(property) == value)
            {
                return;
            }
            element.SetValue(property, value);
        }
    }
}
