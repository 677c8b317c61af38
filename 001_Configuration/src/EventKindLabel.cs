/*
 * Wraps an AlertKind so that displaying it yields the localized description from
 * DescribeEventKind.
 */
using rdpguard_ui;
using System;

namespace Configuration {
	internal sealed class EventKindLabel {
		private AlertKind kind { get; }

		public EventKindLabel( AlertKind value ) {
			kind = value;
		}

		public AlertKind Type => kind;

		public override string ToString() => LogonDescriptions.DescribeEventKind( kind );
	}
}
