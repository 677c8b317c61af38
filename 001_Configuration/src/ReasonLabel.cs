/*
 * Wraps a TaskKind so that displaying it yields the localized text from DescribeReason.
 */
using rdpguard_ui;
using System;

namespace Configuration {
	internal sealed class ReasonLabel {
		private TaskKind kind { get; }

		public ReasonLabel( TaskKind value ) {
			kind = value;
		}

		public TaskKind Type => kind;

		public override string ToString() => LogonDescriptions.DescribeReason( kind );
	}
}
