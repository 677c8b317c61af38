/*
 * Shows manifest entries as rows in a list whose cell columns track the widths of the header
 * elements in MainGrid, plus at most one extra row whose Tag is a HostEntry array and which stands
 * for a group. The Files setter rebuilds the whole list and re-adds that group row last, so
 * setting Files keeps the current group. Row selection and left double-clicks are passed on
 * through the public events, and the type of the clicked row's Tag decides which activation event
 * fires.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Configuration
{
    internal sealed partial class FileListView : UserControl
    {
		public FileListView()
		{
			this.InitializeComponent();
			new RubberBandSelector(this.ItemList);
			this.AttachEvents();
		}

		private void AttachEvents()
		{
			this.ItemList.SelectionChanged += this.List_SelectionChanged;
			this.ItemList.MouseDoubleClick += this.List_MouseDoubleClick;
		}

		public event EventHandler SelectionChanged;

		public event EventHandler FileActivated;

		public event EventHandler GroupActivated;

		public ManifestEntry[] Files
		{
			set
			{
				// Read the group before Clear removes its row, so it can be put back afterwards.
				HostEntry[] groups = this.Groups;
				this.ItemList.Items.Clear();
				foreach (ManifestEntry file in value.OrderBy((ManifestEntry x) => x.Location))
				{
					this.Add(file, new string[]
					{
						file.Location + " " + file.Name + StringDecoder.dna(11451),
						file.FileSize.ToString(StringDecoder.dna(11449)),
						file.CompressedSize.ToString(StringDecoder.dna(11449)),
						((file.Timestamp == DateTime.MinValue) ? string.Empty : file.Timestamp.ToString("yyyy-MM-dd"))
					});
				}
				this.Groups = groups;
			}
			get
			{
				return (from x in this.ItemList.Items.Cast<ListBoxItem>()
				select x.Tag).OfType<ManifestEntry>().ToArray<ManifestEntry>();
			}
		}

		private ListBoxItem Selection
		{
			get
			{
				// Finds the group row by the type of its Tag, not by whether it is selected.
				return this.ItemList.Items.Cast<ListBoxItem>().FirstOrDefault((ListBoxItem x) => x.Tag is HostEntry[]);
			}
		}

		public bool IsGroupSelected
		{
			get
			{
				ListBoxItem selection = this.Selection;
				bool? flag;
				if (selection == null)
				{
					flag = default(bool?);
				}
				else
				{
					flag = selection.IsSelected;
				}
				// When there is no group row the value stays null and this returns false.
				return flag.GetValueOrDefault();
			}
		}

		public HostEntry[] Groups
		{
			get
			{
				ListBoxItem selection = this.Selection;
				HostEntry[] array = ((selection != null) ? selection.Tag : null) as HostEntry[];
				if (array == null)
				{
					// Callers get an empty array rather than null when no group row exists.
					array = Array.Empty<HostEntry>();
				}
				return array;
			}
			set
			{
				ListBoxItem selection = this.Selection;
				if (selection != null)
				{
					// Only one group row can exist, because the old one is removed before any new
					// one is added.
					this.ItemList.Items.Remove(selection);
				}
				if (!value.Any<HostEntry>())
				{
					// An empty array just removes the group row and adds nothing.
					return;
				}
				HostEntry[] items = value;
				string[] array = new string[4];
				array[0] = rdpguard_ui.Strings.Localize(StringDecoder.dna(11346));
				array[1] = value.Length.ToString("N0");
				int num = 2;
				HostEntry[] source = value;
				// For example, three hosts whose ranges hold 1, 256 and 16 addresses give 3 in
				// column 1 and the total 273 in this column.
				array[num] = SumExtensions.Sum(source.Select((HostEntry x) => x.Range.AddressCount)).l("N0");
				array[3] = ")";
				this.Add(items, array);
			}
		}

		public ManifestEntry[] SelectedFiles
		{
			get
			{
				// The group row is skipped because only ManifestEntry tags pass OfType.
				return (from x in this.ItemList.SelectedItems.Cast<ListBoxItem>() select x.Tag).OfType<ManifestEntry>().ToArray<ManifestEntry>();
			}
		}

		private void Add(object tag, params string[] col)
		{
			Grid grid = new Grid();
			// Each header child gets one column whose width is bound to its ActualWidth, so
			// resizing a header resizes that column in every row.
			foreach (FrameworkElement frameworkElement in this.MainGrid.Children)
			{
				ColumnDefinition columnDefinition = new ColumnDefinition();
				columnDefinition.SetBinding(ColumnDefinition.WidthProperty, new Binding
				{
					Source = frameworkElement,
					Path = new PropertyPath(FrameworkElement.ActualWidthProperty)
				});
				grid.ColumnDefinitions.Add(columnDefinition);
			}
			for (int i = 0; i < col.Length; i++)
			{
				TextBlock textBlock = new TextBlock();
				textBlock.Text = col[i];
				textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
				TextBlock textBlock2 = textBlock;
				bool flag;
				// Columns 1 and 2 hold the numbers and are right-aligned. Other columns are
				// left-aligned.
				if (1 <= i && i <= 2)
				{
					flag = true;
				}
				else
				{
					flag = false;
				}
				textBlock2.HorizontalAlignment = (flag ? HorizontalAlignment.Right : HorizontalAlignment.Left);
				Border border = new Border
				{
					Style = this.ItemBorder.Style,
					BorderThickness = new Thickness(0.0, 0.0, (double)((3 != i) ? 1 : 0), 1.0),
					Child = textBlock
				};
				Grid.SetColumn(border, i);
				grid.Children.Add(border);
			}
			this.ItemList.Items.Add(new ListBoxItem
			{
				Content = grid,
				Tag = tag,
				Padding = new Thickness(0.0)
			});
		}

		private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			EventHandler selectionChanged = this.SelectionChanged;
			if (selectionChanged == null)
			{
				return;
			}
			selectionChanged(this, EventArgs.Empty);
		}

		private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ListBoxItem listBoxItem;
			// Only left double-clicks that land inside a row go on. A click on empty list space
			// finds no container and does nothing.
			if (e.ChangedButton != MouseButton.Left || (listBoxItem = this.ItemAt(e.OriginalSource)) == null)
			{
				return;
			}
			if (listBoxItem.Tag is ManifestEntry)
			{
				EventHandler fileActivated = this.FileActivated;
				if (fileActivated != null)
				{
					fileActivated(this, EventArgs.Empty);
				}
			}
			if (listBoxItem.Tag is HostEntry[])
			{
				EventHandler groupActivated = this.GroupActivated;
				if (groupActivated == null)
				{
					return;
				}
				groupActivated(this, EventArgs.Empty);
			}
		}

		private ListBoxItem ItemAt(object originalSource)
		{
			DependencyObject dependencyObject = originalSource as DependencyObject;
			if (dependencyObject == null)
			{
				return null;
			}
			// Walks up from the clicked visual element to the ListBoxItem that contains it.
			return ItemsControl.ContainerFromElement(this.ItemList, dependencyObject) as ListBoxItem;
		}
    }
}
