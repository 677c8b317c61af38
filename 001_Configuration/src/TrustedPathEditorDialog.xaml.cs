using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Configuration {
	internal sealed class TextEntryPage: BaseDialog, IComponentConnector {
		private AddressFilter box;
		internal Hyperlink HelpLink;
		internal TextBox InputBox;
		internal Button SaveButton;
		private bool _contentLoaded;
		
		protected override string Subtitle {
			get {
				return StringDecoder.Decode(23255);
			}
		}
		
		public TextEntryPage(AddressFilter item) {
			InitializeComponent();
			ShowItem(item);
			AttachEvents();
		}
		
		public AddressFilter CurrentItem {
			get {
				return box;
			}
			private set {
				box = value;
			}
		}
		
		protected override string NavigationUrl {
			get {
				return AppResources.TextEntryHelpUrl;
			}
		}
		
		private void ShowItem(AddressFilter item) {
			string text = item != null ? item.Text : null;
			InputBox.Text = text ?? string.Empty;
			InputBox.SelectAll();
		}
		
		private void AttachEvents() {
			Loaded += Window_Loaded;
			SaveButton.Click += SaveButton_Click;
		}
		
		/// <summary>
		/// InitializeComponent
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.14.0")]
		public void InitializeComponent() {
			if (_contentLoaded) {
				return;
			}
			_contentLoaded = true;
			System.Uri resourceLocater = new System.Uri(StringDecoder.Decode(23183), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}
		
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.14.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			switch (connectionId)
			{
			case 1:
			this.HelpLink = ((System.Windows.Documents.Hyperlink)(target));
			return;
			case 2:
			this.InputBox = ((System.Windows.Controls.TextBox)(target));
			return;
			case 3:
			this.SaveButton = ((System.Windows.Controls.Button)(target));
			return;
			}
			this._contentLoaded = true;
		}
		
		/// <summary>Handles the Loaded event of the Window control.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		void Window_Loaded(object sender, RoutedEventArgs e) {
			InputBox.Focus();
		}
		
		/// <summary>Handles the Click event of the SaveButton control.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		void SaveButton_Click(object sender, RoutedEventArgs e) {
			string text = InputBox.Text.Trim();
			CurrentItem = string.IsNullOrEmpty(text) ? null : new AddressFilter(text);
			CloseWithResult(true);
		}
	}
}
