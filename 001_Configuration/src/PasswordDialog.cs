/*
 * A WPF password field that tracks one of four modes: keep a stored password, use newly typed
 * text, send no password, or save the password for an account. ApplyState loads an AuthSettings
 * record and a mode. SetPassword and the PasswordChanged handler switch modes, call RefreshSaveUI
 * to update the watermark, tooltip, clear button, account label and remember checkbox, then raise
 * StateChanged. Callers read Password, CanSubmit and StateSnapshot. StateSnapshot writes the mode
 * number into Kind, which ApplyState reads back. AccountName should be set before ApplyState,
 * since ApplyState records the current account as the one a saved password belongs to.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Configuration {
	internal sealed partial class PasswordDialog : UserControl {
		/// <summary>
		/// These values are also stored as AuthSettings.Kind by StateSnapshot and checked by
		/// ApplyState, so their numbers must stay stable.
		/// </summary>
		const int ModeKeepStored = 0;
		const int ModeEntered = 1;
		const int ModeEmpty = 2;
		const int ModeSaved = 3;

		AuthSettings settings;
		string accountName;
		string savedAccountName;

		public event EventHandler StateChanged;

		int mode = ModeEmpty;

		public PasswordDialog() {
			InitializeComponent();

			InitializeTexts();
			SubscribeRichOfPromiseEvents();
		}

		void InitializeTexts() {
			ClearButtonToolTip = rdpguard_ui.Strings.Localize(StringDecoder.dna(10970));
			statusText.Text = rdpguard_ui.Strings.Localize(StringDecoder.dna(10991));
			RefreshSaveUI();
		}

		void SubscribeRichOfPromiseEvents() {
			passwordBox.PasswordChanged += PasswordChanged;
			rememberCheckBox.Click += RememberPasswordClickHandler;
			clearButton.Click += ClearPasswordClickHandler;

			passwordBox.IsKeyboardFocusedChanged += PasswordFocusChanged;
		}

		public string ClearButtonToolTip {
			get => clearButton.ToolTip as string;
			set => clearButton.ToolTip = value;
		}

		public string Password {
			get {
				if(mode != ModeEntered) {
					return string.Empty;
				}
				return passwordBox.Password;
			}
		}

		public bool HasStoredPassword {
			get {
				switch(mode) {
				case ModeSaved:
					return true;
				case ModeKeepStored:
					// In keep mode the box is blank, so whether a password exists comes only from
					// settings.IsQuoted.
					return settings != null && settings.IsQuoted;
				default:
					// Password returns text only in ModeEntered, so ModeEmpty always yields false
					// here.
					return !string.IsNullOrEmpty(Password);
				}
			}
		}

		public bool IsPasswordLocked {
			get {
				int? variant = settings?.Variant;
				// Variants 1 and 2 lock the entry. Variant 2 can still allow saving, as checked
				// below.
				return variant == 1 || variant == 2;
			}
		}

		bool CanOnlySaveGuardAuthPassword {
			get {
				if(settings == null || settings.Variant != 2) {
					return false;
				}
				if(string.IsNullOrEmpty(accountName)) {
					return false;
				}

				// For example, after ApplyState runs with account "a", changing AccountName to "b"
				// makes this false.
				return accountName == savedAccountName;
			}
		}

		public string AccountName {
			get => accountName;
			set {
				if(accountName == value) { // no change
					return;
				}
				accountName = value;
				// A saved password belongs to savedAccountName, so switching accounts drops back
				// to keep mode through SetPassword, which also raises StateChanged.
				if(mode == ModeSaved && !CanOnlySaveGuardAuthPassword) {
					SetPassword(string.Empty, ModeKeepStored);
					return;
				}
				RefreshSaveUI();
			}
		}

		public bool CanSubmit {
			get {
				switch(mode) {
				case ModeKeepStored:
					return !IsPasswordLocked && !string.IsNullOrEmpty(settings?.Description);
				case ModeSaved:
					return CanOnlySaveGuardAuthPassword && !string.IsNullOrEmpty(settings?.Description);
				case ModeEntered:
					return !string.IsNullOrEmpty(Password);
				case ModeEmpty:
					return true;
				default:
					return false;
				}
			}
		}

		public AuthSettings StateSnapshot {
			get {
				var s = new AuthSettings { Kind = mode };
				// Saved mode reports IsQuoted false, so the two modes stay distinct through Kind.
				s.IsQuoted = mode != ModeSaved && HasStoredPassword;
				s.Description = settings?.Description;
				// A locked entry that this account cannot save for is reported as variant 1. For
				// example, variant 2 with a changed account gives 1. Otherwise the original
				// variant is kept, or 0 when there are no settings.
				s.Variant = IsPasswordLocked && !CanOnlySaveGuardAuthPassword ? 1 : settings?.Variant ?? 0;
				return s;
			}
		}

		public void ClearPassword() {
			SetPassword(string.Empty, ModeEmpty);
		}

		public void ApplyState(string password, AuthSettings state) {
			// Without a state, the mode follows the password: null or empty gives ModeEmpty, and
			// any text gives ModeEntered.
			int rqState = state != null ? state.Kind :
				string.IsNullOrEmpty(password) ? ModeEmpty :
				ModeEntered;

			if(rqState != ModeKeepStored && rqState != ModeSaved && rqState != ModeEntered && rqState != ModeEmpty) {
				throw new ArgumentException(StringDecoder.dna(22477));
			}

			settings = state;
			savedAccountName = accountName;
			SetPassword(password, rqState);
		}

		void RememberPasswordClickHandler(object sender, RoutedEventArgs e) {
			// Clicks only count when saving is allowed for this account and the process runs as
			// administrator.
			if(!CanOnlySaveGuardAuthPassword || !Privileges.IsAdministrator) {
				return;
			}

			SetPassword(string.Empty, rememberCheckBox.IsChecked.GetValueOrDefault() ? ModeSaved : ModeKeepStored);
		}

		void SetPassword(string what, int how) {
			mode = how;

			// Detaching the handler stops this assignment from reaching PasswordChanged, which
			// would replace the requested mode with Empty or Entered.
			passwordBox.PasswordChanged -= PasswordChanged;
			try {
				passwordBox.Password = how == ModeEntered ? what ?? string.Empty : string.Empty;
			} finally {
				passwordBox.PasswordChanged += PasswordChanged;
			}
			RefreshSaveUI();
			StateChanged?.Invoke(this, EventArgs.Empty);
		}

		void PasswordChanged(object sender, RoutedEventArgs e) {
			// Typing or deleting text always leaves the keep and saved modes.
			mode = string.IsNullOrEmpty(passwordBox.Password) ? ModeEmpty : ModeEntered;
			RefreshSaveUI();
			StateChanged?.Invoke(this, EventArgs.Empty);
		}

		void RefreshSaveUI() {
			bool areSaved = mode == ModeKeepStored && HasStoredPassword;

			// The watermark hides while the box has focus, which is why focus changes also call
			// this method.
			watermark.Visibility = areSaved && !passwordBox.IsKeyboardFocused ? Visibility.Visible : Visibility.Collapsed;
			passwordBox.ToolTip = areSaved ? rdpguard_ui.Strings.Localize(StringDecoder.dna(22285)) : null;

			// Clearing is possible when a password is stored, or when text has been typed into an
			// unlocked entry.
			clearButton.IsEnabled = HasStoredPassword || (!IsPasswordLocked && !(mode == ModeEmpty));

			accountLabel.Visibility = IsPasswordLocked ? Visibility.Visible : Visibility.Collapsed;
			accountLabel.Text = CanOnlySaveGuardAuthPassword ? rdpguard_ui.Strings.FormatString(rdpguard_ui.Strings.Localize(StringDecoder.dna(22211)), new object[] { AccountName }) : rdpguard_ui.Strings.Localize(StringDecoder.dna(22331));

			rememberCheckBox.Visibility = CanOnlySaveGuardAuthPassword ? Visibility.Visible : Visibility.Collapsed;
			rememberCheckBox.IsEnabled = CanOnlySaveGuardAuthPassword && Privileges.IsAdministrator;
			rememberCheckBox.IsChecked = mode == ModeSaved;
		}

		void PasswordFocusChanged(object sender, DependencyPropertyChangedEventArgs e) {
			RefreshSaveUI();
		}

		void ClearPasswordClickHandler(object sender, RoutedEventArgs e) {
			ClearPassword();
			passwordBox.Focus();
		}
	}
}
