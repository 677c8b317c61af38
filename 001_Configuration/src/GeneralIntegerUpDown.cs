using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Configuration
{
	/// <summary>An empty placeholder control.</summary>
	internal sealed class PlaceholderControl : Control
	{
		/// <summary>Creates a new instance.</summary>
		public PlaceholderControl()
		{
		} // constructor
	} // class
	
	/// <summary>A control capable of incrementing and decrementing numeric values.</summary>
	internal sealed partial class NumericUpDown : UserControl
	{
		/// <summary>If TRUE, do not handle TextChanged events.</summary>
		private bool isUpdatingText;
		
		/// <summary>The value of the Value dependency property.</summary>
		public static readonly DependencyProperty			ValueProperty;
		
		/// <summary>Gets or sets the current numeric value.</summary>
		public int Value
		{
			get {return (int) GetValue(ValueProperty);}
			set {SetValue(ValueProperty, value);}
		} // property
		
		/// <summary>The value of the Minimum dependency property.</summary>
		public static readonly DependencyProperty MinimumProperty;
		
		/// <summary>Gets or sets the minimum value of the integer.</summary>
		public int Minimum
		{
			get {return (int) GetValue(MinimumProperty);}
			set {SetValue(MinimumProperty, value);}
		} // property
		
		/// <summary>The value of the Maximum dependency property.</summary>
		public static readonly DependencyProperty			MaximumProperty;
		
		/// <summary>Gets or sets the maximum value of the integer.</summary>
		public int Maximum
		{
			get {return (int) GetValue(MaximumProperty);}
			set {SetValue(MaximumProperty, value);}
		} // property
		
		/// <summary>The value of the Step dependency property.</summary>
		public static readonly DependencyProperty 			StepProperty;
		
		/// <summary>Gets or sets the step value.</summary>
		public int Step
		{
			get {return (int) GetValue(StepProperty);}
			set {SetValue(StepProperty, value);}
		} // property
		
		/// <summary>Creates a new instance.</summary>
		public NumericUpDown()
		{
			InitializeComponent();
			UpdateText();
			UpdateButtons();
			AttachEventHandlers();
		} // constructor
		
		/// <summary>Registers dependency properties.</summary>
		static NumericUpDown()
		{
			// Value clamps through CoerceValueProperty, so any assigned number outside the range
			// is stored as the nearest bound; when Maximum is below Minimum, Minimum wins (Minimum
			// 10, Maximum 5 gives 10 for any input).
			ValueProperty = DependencyProperty.Register(StringDecoder.dna(10750), typeof (int), typeof (NumericUpDown), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged, CoerceValueProperty));
			// Minimum and Maximum changes re-run the coercion of Value, so narrowing the range
			// pulls the current value inside it.
			MinimumProperty = DependencyProperty.Register(StringDecoder.dna(10527), typeof (int), typeof (NumericUpDown), new PropertyMetadata(0, OnRangePropertyChanged));
			MaximumProperty = DependencyProperty.Register(StringDecoder.dna(10523), typeof (int), typeof (NumericUpDown), new PropertyMetadata(int.MaxValue, OnRangePropertyChanged));
			StepProperty = DependencyProperty.Register(StringDecoder.dna(10503), typeof (int), typeof (NumericUpDown), new PropertyMetadata(1));
		} // static constructor
		
		/// <summary>Subscribes to events of the control and its parts.</summary>
		private void AttachEventHandlers()
		{
			PreviewMouseWheel += Control_PreviewMouseWheel;
			ValueTextBox.PreviewKeyDown += ValueTextBox_PreviewKeyDown;
			ValueTextBox.PreviewTextInput += ValueTextBox_PreviewTextInput;
			ValueTextBox.TextChanged += ValueTextBox_TextChanged;
			ValueTextBox.LostKeyboardFocus += ValueTextBox_LostKeyboardFocus;
			IncreaseButton.Click += IncreaseButton_Click;
			DecreaseButton.Click += DecreaseButton_Click;
			IsEnabledChanged += Control_IsEnabledChanged;
			DataObject.AddPastingHandler(ValueTextBox, ValueTextBox_Pasting);
		} // method
		
		/// <summary>Event handler. Called when <see cref="ValueProperty"/> is coerced.</summary>
		private static object CoerceValueProperty(DependencyObject sender, object baseValue)
		{
			NumericUpDown control = (NumericUpDown) sender;
			int value = (int) baseValue;
			if (value < control.Minimum)
				return control.Minimum;
			// Taking the larger bound keeps an inverted range from returning a value below
			// Minimum.
			int maximum = Math.Max(control.Minimum, control.Maximum);
			if (value > maximum)
				return maximum;
			return value;
		} // method
		
		/// <summary>Event handler. Called when <see cref="ValueProperty"/> property value has changed.</summary>
		private static void OnValuePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			NumericUpDown control = (NumericUpDown) sender;
			control.UpdateText();
			control.UpdateButtons();
		} // method
		
		/// <summary>Event handler. Called when <see cref="MinimumProperty"/> or <see cref="MaximumProperty"/> property value has changed.</summary>
		private static void OnRangePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			NumericUpDown control = (NumericUpDown) sender;
			// Re-coercion needs no new value: it reapplies the coerce callback to the stored base
			// value, which may move the effective value back out toward it if the range widens
			// again.
			control.CoerceValue(ValueProperty);
			control.UpdateButtons();
		} // method
		
		/// <summary>Event handler. Called when text in the text box has changed.</summary>
		private void ValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Set while UpdateText writes the box, so the programmatic text is not parsed back
			// into Value.
			if (isUpdatingText)
				return;
			// Partial input such as a lone minus sign or an empty box fails to parse and leaves
			// Value untouched; the box is reset to Value when focus leaves. A parsed number
			// outside the range is coerced, yet the box keeps the typed text until focus leaves.
			if (int.TryParse(ValueTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
				Value = parsed;
		} // method
		
		/// <summary>Event handler. Called when data (text) is pasted.</summary>
		private void ValueTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
		{
			if (!e.DataObject.GetDataPresent(DataFormats.Text))
			{
				e.CancelCommand();
				return;
			} // if
			
			string text = e.DataObject.GetData(DataFormats.Text) as string;
			// Pasted text gets the same character check as typed text, so the box never receives
			// letters or separators through the clipboard.
			if (!IsValidInput(text))
				e.CancelCommand();
		} // method
		
		/// <summary>Event handler. Called when user press a key.</summary>
		private void ValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Up:
					e.Handled = true;
					ChangeValue(Step);
					break;
				
				case Key.Down:
					ChangeValue(-Step);
					e.Handled = true;
					break;
			} // switch
		} // method
		
		/// <summary>Event handler. Called when user scrolls the mouse wheel.</summary>
		private void Control_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (!IsEnabled || e.Delta == 0)
				return;
			// Only a wheel step that actually changes the value is consumed.
			if (ChangeValue(e.Delta > 0 ? Step : -Step))
				e.Handled = true;
		} // method
		
		/// <summary>Event handler. Called when user types text into the text box.</summary>
		private void ValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Marking the input handled drops the characters; this only filters characters, so
			// "1-2" can still be typed and simply never parses.
			e.Handled = !IsValidInput(e.Text);
		} // method
		
		/// <summary>Event handler. Called when the text box loses keyboard focus.</summary>
		private void ValueTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			UpdateText();
		} // method
		
		/// <summary>Event handler. Called when user clicks the increase button.</summary>
		private void IncreaseButton_Click(object sender, RoutedEventArgs e)
		{
			ChangeValue(Step);
		} // method
		
		/// <summary>Event handler. Called when user clicks the decrease button.</summary>
		private void DecreaseButton_Click(object sender, RoutedEventArgs e)
		{
			ChangeValue(-Step);
		} // method
		
		/// <summary>Event handler. Called when the control is enabled or disabled.</summary>
		private void Control_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateButtons();
		} // method
		
		/// <summary>Checks if specified text contains only digits and optional minus-signs (allowed only when minimum is negative).</summary>
		/// <returns>TRUE if specified string contains only allowed characters; otherwise, FALSE.</returns>
		private bool IsValidInput(string text)
		{
			if (string.IsNullOrEmpty(text))
				return true;
			for (int index = 0; index < text.Length; index ++) // foreach char
			{
				char character = text[index];
				if (!char.IsDigit(character))
				{
					// A minus sign is accepted only when negative values are reachable; its
					// position is not checked here.
					if ('-' == character && Minimum < 0)
						continue;
					
					return false;
				} // if
			} // for
			
			return true;
		} // method
		
		/// <summary>Increments or decrements the numeric value.</summary>
		/// <returns>If value of the <see cref="ValueProperty"/> dependency property has been changed, returns TRUE; otherwise, FALSE.</returns>
		private bool ChangeValue(int delta)
		{
			// A Step of zero or a negative Step still moves by at least one in the requested
			// direction (Step 0, delta 0 gives +1 for the Up key; delta -5 gives -5).
			int step = Math.Max(1, Math.Abs(delta));
			// The sum is formed in long so Value + Step near int.MaxValue does not wrap before
			// clamping (int.MaxValue + 1 becomes 2147483648, then clamps to Maximum).
			long newValue = (long) Value + (delta < 0 ? -step : step);
			if (newValue < Minimum) newValue = Minimum;
			if (newValue > Maximum) newValue = Maximum;
			// Returning FALSE at a bound lets the wheel handler leave the event unhandled, so an
			// enclosing scroll viewer can scroll instead.
			if (Value == newValue) return false;
			
			Value = (int) newValue;
			return true;
		} // method
		
		/// <summary>Updates value in the text box if it is not the same as actual value.</summary>
		private void UpdateText()
		{
			// Coercion and change callbacks can fire before InitializeComponent has created the
			// parts.
			if (ValueTextBox == null)
				return;
			
			string text = Value.ToString(CultureInfo.InvariantCulture);
			// Skipping an identical string keeps the caret where the user left it while typing.
			if (ValueTextBox.Text == text)
				return;
			
			isUpdatingText = true;
			try
			{
				ValueTextBox.Text = text;
				// After a programmatic change the caret goes to the end so further typing appends.
				ValueTextBox.CaretIndex = ValueTextBox.Text.Length;
			}
			finally
			{
				isUpdatingText = false;
			} // try
		} // method
		
		/// <summary>Updates state of buttons.</summary>
		private void UpdateButtons()
		{
			if (IncreaseButton == null || DecreaseButton == null)
				return;
			
			// The buttons mirror the control's enabled state as well as the bounds, so a disabled
			// control also disables its repeat buttons.
			IncreaseButton.IsEnabled = IsEnabled && Value < Maximum;
			DecreaseButton.IsEnabled = IsEnabled && Value > Minimum;
		} // method
	} // class
} // namespace
