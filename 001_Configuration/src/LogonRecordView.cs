/*
 * Presents one row as either a route or, when credentials are given, a server account. Each text
 * property switches on whether credentials is null. Only Enabled can change, and it notifies bound
 * views through PropertyChanged.
 */
using rdpguard_ui;
using System;
using System.ComponentModel;

namespace Configuration {
	internal sealed class LogonRecordView : INotifyPropertyChanged {
		private Route route { get; }
		private Credentials credentials { get; set; }

		public Route Target => route;

		public Credentials Credentials => credentials;

		public bool CanEdit => canEdit;
		private bool canEdit;

		public bool Enabled {
			// A null route, or a route whose Enabled is true, both read as enabled.
			get => route?.Enabled != false;

			set {
				// Writes and notifications happen only for editable rows with a route and a real
				// change, so setting the same value raises no event.
				if ( CanEdit && route != null && route.Enabled != value ) {
					route.Enabled = value;
					PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( StringDecoder.dna( 10700 ) ) );
				}
			}
		}

		public bool IsRestricted => isRestricted;
		private readonly bool isRestricted;

		public string First {
			get {
				if ( credentials == null ) return LogonDescriptions.DescribeEventKind( route.Endpoint.Type );
				return credentials.Server;
			}
		}

		public string Second {
			get {
				if ( credentials == null ) return LogonDescriptions.DescribeReason( route.Extra.Type );
				return credentials.Port.ToString();
			}
		}

		public string Details {
			get {
				if ( credentials == null ) {
					string result = IsRestricted ? Strings.Localize( StringDecoder.dna( 10742 ) ) + StringDecoder.dna( 10670 ) : "";
					result += LogonDescriptions.Details( route.Extra );
					return result;
				}

				return Strings.Localize( credentials.UseSsl ? StringDecoder.dna( 10542 ) : StringDecoder.dna( 10515 ) );
			}
		}

		public string Username => credentials?.Username;

		public string Password {
			get {
				// Returns a fixed placeholder, never the password itself, when a password is set
				// or the options are quoted.
				if ( credentials?.Options?.IsQuoted == true || string.IsNullOrEmpty( credentials?.Password ) == false ) return StringDecoder.dna( 10554 );
				return "";
			}
		}

		public LogonRecordView( Route target, Credentials account, bool editable, bool restricted = false ) {
			route = target;
			credentials = account;
			canEdit = editable;
			// A null target makes the pattern test false, leaving restriction to the flag alone.
			isRestricted = restricted || target?.Extra.Options?.Variant is 1 or 2;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
