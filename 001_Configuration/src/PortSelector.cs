using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using rdpguard.lib;

namespace Configuration
{
	/// <summary>A control that lets user choose which ports apply: all ports, all except selected ones, or selected ones only.</summary>
	internal sealed partial class PortSelector : UserControl
	{
		/// <summary>Event handler. Called when user select other options.</summary>
		public event EventHandler SelectionChanged;

		/// <summary>Creates a new instance.</summary>
		public PortSelector()
		{
			InitializeComponent();
			AllPortsRadio.IsChecked = true;
			AttachEventHandlers();
		} // constructor

		/// <summary>Gets or sets the title of the "all ports" option.</summary>
		public string AllPortsTitle
		{
			get {return AllPortsTitleBlock.Text;}
			set {AllPortsTitleBlock.Text = value;}
		} // property

		/// <summary>Gets or sets the note of the "all ports" option.</summary>
		public string AllPortsNote
		{
			get {return AllPortsNoteBlock.Text;}
			set {AllPortsNoteBlock.Text = value;}
		} // property

		/// <summary>Gets or sets the title of the "all except selected" option.</summary>
		public string AllExceptSelectedTitle
		{
			get {return AllExceptSelectedTitleBlock.Text;}
			set {AllExceptSelectedTitleBlock.Text = value;}
		} // property

		/// <summary>Gets or sets the note of the "all except selected" option.</summary>
		public string AllExceptSelectedNote
		{
			get {return AllExceptSelectedNoteBlock.Text;}
			set {AllExceptSelectedNoteBlock.Text = value;}
		} // property

		/// <summary>Gets or sets the title of the "selected only" option.</summary>
		public string SelectedOnlyTitle
		{
			get {return SelectedOnlyTitleBlock.Text;}
			set {SelectedOnlyTitleBlock.Text = value;}
		} // property

		/// <summary>Gets or sets the note of the "selected only" option.</summary>
		public string SelectedOnlyNote
		{
			get {return SelectedOnlyNoteBlock.Text;}
			set {SelectedOnlyNoteBlock.Text = value;}
		} // property

		/// <summary>Gets or sets the selection: the <see cref="PortsMode"/> indicator and the listed ports.</summary>
		public PortFilter Selection
		{
			get
			{
				PortFilter filter = new PortFilter();
				// With no option checked, the getter reports all ports with an empty list.
				filter.Mode = AllExceptSelectedRadio.IsChecked == true ? PortsMode.AllExceptSelected : SelectedOnlyRadio.IsChecked == true ? PortsMode.SelectedOnly : PortsMode.AllPorts;
				// Only the box that belongs to the checked option is parsed; text left in the
				// other box is ignored.
				filter.Ports = AllExceptSelectedRadio.IsChecked == true ? ShortArrayCodec.Parse(AllExceptSelectedBox.Text, null) : SelectedOnlyRadio.IsChecked == true ? ShortArrayCodec.Parse(SelectedOnlyBox.Text, null) : Array.Empty<ushort>();
				return filter;
			} // get
			
			set
			{
				// A mode whose option is hidden is not selected; the selection falls back to the
				// all-ports option even when that option is hidden too.
				AllExceptSelectedRadio.IsChecked = PortsMode.AllExceptSelected == value.Mode && AllExceptSelectedRadio.Visibility == Visibility.Visible;
				SelectedOnlyRadio.IsChecked = PortsMode.SelectedOnly == value.Mode && SelectedOnlyRadio.Visibility == Visibility.Visible;
				// Checking a radio button here raises SelectionChanged, and setting each box's
				// Text raises it again, so one assignment can notify subscribers several times.
				AllPortsRadio.IsChecked = AllExceptSelectedRadio.IsChecked == true || SelectedOnlyRadio.IsChecked == true ? false : true;
				// The list of the unselected mode is cleared, so reading Selection back returns
				// only the ports that were assigned.
				AllExceptSelectedBox.Text = PortsMode.AllExceptSelected == value.Mode ? ShortArrayCodec.Format(value.Ports) : string.Empty;
				SelectedOnlyBox.Text = PortsMode.SelectedOnly == value.Mode ? ShortArrayCodec.Format(value.Ports) : string.Empty;
			} // set
		} // property
		
		/// <summary>Sets available options.</summary>
		/// <param name="modes">Options (one or more).</param>
		public void SetAvailableModes(params rdpguard.lib.PortsMode[] modes)
		{
			AllPortsRadio.Visibility = modes.Contains(PortsMode.AllPorts) ? Visibility.Visible : Visibility.Collapsed;
			AllExceptSelectedRadio.Visibility = modes.Contains(PortsMode.AllExceptSelected) ? Visibility.Visible : Visibility.Collapsed;
			SelectedOnlyRadio.Visibility = modes.Contains(PortsMode.SelectedOnly) ? Visibility.Visible : Visibility.Collapsed;
			// Changing the available options always resets the choice to all ports, so a previous
			// Selection must be assigned again afterwards.
			AllPortsRadio.IsChecked = true;
		} // method
		
		/// <summary>Subscribes to events of the options and the port boxes.</summary>
		private void AttachEventHandlers()
		{
			// Only Checked is handled; switching options unchecks the previous radio button, so
			// one notification per switch is enough.
			AllPortsRadio.Checked += AllPortsRadio_Checked;
			AllExceptSelectedRadio.Checked += AllExceptSelectedRadio_Checked;
			SelectedOnlyRadio.Checked += SelectedOnlyRadio_Checked;
			AllExceptSelectedBox.TextChanged += AllExceptSelectedBox_TextChanged;
			SelectedOnlyBox.TextChanged += SelectedOnlyBox_TextChanged;
		} // method
	
		/// <summary>Event handler. Called when user select other options.</summary>
		private void AllPortsRadio_Checked(object sender, RoutedEventArgs e)
		{
			// The delegate is copied first so a subscriber removed on another thread between the
			// check and the call does not cause a null invocation.
			EventHandler handler = SelectionChanged;
			if (handler == null)
				return;
			handler.Invoke(this, EventArgs.Empty);
		} // method
		
		/// <summary>Event handler. Called when user select other options.</summary>
		private void AllExceptSelectedRadio_Checked(object sender, RoutedEventArgs e)
		{
			EventHandler handler = SelectionChanged;
			if (handler == null)
				return;
			handler.Invoke(this, EventArgs.Empty);
		} // method
		
		/// <summary>Event handler. Called when user select other options.</summary>
		private void SelectedOnlyRadio_Checked(object sender, RoutedEventArgs e)
		{
			EventHandler handler = SelectionChanged;
			if (handler == null)
				return;
			handler.Invoke(this, EventArgs.Empty);
		} // method
		
		/// <summary>Event handler. Called when user changes excepted ports.</summary>
		private void AllExceptSelectedBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			EventHandler handler = SelectionChanged;
			if (handler == null)
				return;
			handler.Invoke(this, EventArgs.Empty);
		} // method
		
		/// <summary>Event handler. Called when user changes selected ports.</summary>
		private void SelectedOnlyBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			EventHandler handler = SelectionChanged;
			if (handler == null)
				return;
			handler.Invoke(this, EventArgs.Empty);
		} // method
	} // class
} // namespace
