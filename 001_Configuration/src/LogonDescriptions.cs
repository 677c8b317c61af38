/*
 * Turns alert kinds, task kinds and automation task entries into localized display text. Each kind
 * maps to a decoded resource key that Strings.Localize resolves. Details picks a branch by the
 * entry's concrete type, collects one labelled line per field through AddLine, masks secret fields
 * through AddSecret, and joins the lines into one string.
 */
using Configuration;
using rdpguard_ui;
using System;
using System.Collections.Generic;

namespace Configuration {
	internal static class LogonDescriptions {
		public static string DescribeEventKind( AlertKind kind ) {
			string key;
			switch ( kind ) {
			case AlertKind.hs:
				key = StringDecoder.dna( 10421 );
				break;
			case AlertKind.ht:
				key = StringDecoder.dna( 10332 );
				break;
			case AlertKind.hz:
				key = StringDecoder.dna( 21869 );
				break;
			case AlertKind.hu:
				key = StringDecoder.dna( 21790 );
				break;
			case AlertKind.hy:
				key = StringDecoder.dna( 21533 );
				break;
			case AlertKind.hv:
				key = StringDecoder.dna( 21562 );
				break;
			case AlertKind.hw:
				key = StringDecoder.dna( 21470 );
				break;
			case AlertKind.hx:
				key = StringDecoder.dna( 16766 );
				break;
			// Any AlertKind value not listed above, including undefined numeric values, gets this
			// fallback key, so a string always comes back.
			default:
				key = StringDecoder.dna( 16450 );
				break;
			}

			return Strings.Localize( key );
		}

		public static string DescribeReason( TaskKind kind ) {
			string key;
			switch ( kind ) {
			case TaskKind.il:
				key = StringDecoder.dna( 16507 );
				break;
			case TaskKind.im:
				key = StringDecoder.dna( 16390 );
				break;
			case TaskKind.@in:
				key = StringDecoder.dna( 16427 );
				break;
			case TaskKind.io:
				key = StringDecoder.dna( 32706 );
				break;
			case TaskKind.ip:
				key = StringDecoder.dna( 32724 );
				break;
			// Unlisted TaskKind values fall back to this key instead of failing.
			default:
				key = StringDecoder.dna( 32761 );
				break;
			}

			return Strings.Localize( key );
		}

		public static string Details( AutomationTask entry ) {
			var details = new List<string>();

			// The type tests run in order and only the first match adds lines; an entry of none of
			// these types yields an empty string.
			if ( entry is EmailTarget email ) {
				AddLine( StringDecoder.dna( 32648 ), email.jd, ref details );
				AddLine( StringDecoder.dna( 32662 ), email.jf, ref details );
				AddLine( StringDecoder.dna( 32695 ), email.ix, ref details );
				AddLine( StringDecoder.dna( 32576 ), email.je, ref details );
				AddLine( StringDecoder.dna( 32605 ), email.jg, ref details );
			} else if ( entry is CredentialLogEntry credential ) {
				AddLine( StringDecoder.dna( 32621 ), credential.iv, ref details );
				AddLine( StringDecoder.dna( 32626 ), credential.Username, ref details );
				AddLine( StringDecoder.dna( 32695 ), credential.ix, ref details );
				AddLine( StringDecoder.dna( 32515 ), credential.iw, ref details );
				AddSecret( StringDecoder.dna( 32555 ), credential.Password, entry, ref details );
			} else if ( entry is LabelTarget label ) {
				AddLine( StringDecoder.dna( 32568 ), label.iy, ref details );
				AddLine( StringDecoder.dna( 32463 ), label.jc, ref details );
				AddLine( StringDecoder.dna( 32479 ), label.iz, ref details );
				AddLine( StringDecoder.dna( 32502 ), label.jb, ref details );
			} else if ( entry is AccountLogEntry account ) {
				AddSecret( StringDecoder.dna( 32388 ), account.iu, entry, ref details );
			} else if ( entry is ExecutionTask task ) {
				AddSecret( StringDecoder.dna( 32407 ), task.Command, entry, ref details );
				// A null Rule passes null, which AddLine writes as the label with nothing after
				// it.
				AddLine( StringDecoder.dna( 32420 ), task.Rule?.Key, ref details );
				AddLine( StringDecoder.dna( 30868 ), task.Label, ref details );
			}

			// Both Replace calls substitute the same replacement string, so either decoded
			// sequence ends up as that one string in the output.
			return string.Join( StringDecoder.dna( 30884 ), details ).Replace( StringDecoder.dna( 30907 ), StringDecoder.dna( 30905 ) ).Replace( StringDecoder.dna( 30911 ), StringDecoder.dna( 30905 ) );
		}

		private static void AddLine( string label, object value, ref List<string> lines ) {
			// Booleans become one of two localized words rather than their ToString; null stays
			// null and concatenates as empty.
			string text = value is bool ? Strings.Localize( ( bool )value ? StringDecoder.dna( 30728 ) : StringDecoder.dna( 30843 ) ) : value?.ToString();
			// Trailing colons are trimmed from the localized label before the separator, so keys
			// with or without a colon print alike.
			lines.Add( Strings.Localize( label ).TrimEnd( ':' ) + StringDecoder.dna( 30748 ) + text );
		}

		private static void AddSecret( string label, string value, AutomationTask entry, ref List<string> lines ) {
			AuthSettings settings = entry.Options;
			// The line is added only when the entry has no settings or their Kind is nonzero; with
			// Kind 0 it is omitted. The value shows as asterisks of equal length, e.g. five
			// characters give five asterisks, and null or empty shows nothing.
			if ( settings == null || settings.Kind != 0 ) {
				AddLine( label, string.IsNullOrEmpty( value ) ? string.Empty : new string( '*', value.Length ), ref lines );
			}
		}
	}
}
