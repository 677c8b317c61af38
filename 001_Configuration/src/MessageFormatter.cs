/*
 * Turns an AlertKind into the text an automation task carries: a localized subject and
 * description, a severity name, a set of key/value fields, and payloads built from those fields.
 * ApplyMessage is the entry point and picks which of these to write from the task's runtime type.
 * BuildPayload and GetDistinctTokens both draw on GetFields, and GetTagList splits the output of
 * GetDistinctTokens on spaces and looks each piece up in TokenLabels. Each switch has a default
 * branch, so kinds not listed still get a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Newtonsoft.Json.Linq;
using rdpguard_ui;

namespace Configuration {
	internal static class MessageFormatter
	{
		public static (string Subject, string Description) GetMessageParts(AlertKind kind)
		{
			switch (kind)
			{
				case AlertKind.hs:
					// hs and ht share DefaultDescription and fill their subject templates with the
					// same single argument; only the template differs.
					return (Strings.FormatString(Strings.Localize("[kj.dna(24422)]"), new object[] { "[kj.dna(24323)]" }), DefaultDescription);
				case AlertKind.ht:
					return (Strings.FormatString(Strings.Localize("[kj.dna(24324)]"), new object[] { "[kj.dna(24323)]" }), DefaultDescription);
				case AlertKind.hz:
					return (Strings.Localize("[kj.dna(24359)]"), Strings.FormatString(Strings.Localize("[kj.dna(24261)]"), new object[] { "[kj.dna(24292)]" }));
				case AlertKind.hu:
					return (Strings.FormatString(Strings.Localize("[kj.dna(24245)]"), new object[] { "[kj.dna(24165)]", "[kj.dna(24323)]" }), Strings.FormatString(Strings.Localize("[kj.dna(24079)]"), new object[] { "[kj.dna(24323)]", "[kj.dna(24165)]", "[kj.dna(24292)]" }));
				case AlertKind.hy:
					return (Strings.FormatString(Strings.Localize("[kj.dna(24087)]"), new object[] { "[kj.dna(24323)]" }), Strings.FormatString(Strings.Localize("[kj.dna(24113)]"), new object[] { "[kj.dna(24323)]", "[kj.dna(24165)]", "[kj.dna(23945)]", "[kj.dna(24292)]" }));
				case AlertKind.hv:
					return (Strings.FormatString(Strings.Localize("[kj.dna(23940)]"), new object[] { "[kj.dna(23883)]" }), Strings.FormatString(Strings.Localize("[kj.dna(23911)]"), new object[] { "[kj.dna(23821)]" }));
				case AlertKind.hw:
					return (Strings.Localize("[kj.dna(23824)]"), Strings.FormatString(Strings.Localize("[kj.dna(23857)]"), new object[] { "[kj.dna(20676)]", "[kj.dna(24292)]" }));
				default:
					return (Strings.Localize("[kj.dna(20617)]"), Strings.FormatString(Strings.Localize("[kj.dna(20548)]"), new object[] { "[kj.dna(24292)]" }));
			}
		}
		/// <summary>
		/// Computed on every access, so it is localized and formatted afresh each time; the
		/// template receives seven arguments.
		/// </summary>
		private static string DefaultDescription => Strings.FormatString(Strings.Localize("[kj.dna(20480)]"), new object[] { "[kj.dna(20045)]", "[kj.dna(20082)]", "[kj.dna(20085)]", "[kj.dna(19974)]", "[kj.dna(19985)]", "[kj.dna(19906)]", "[kj.dna(19929)]" });
		/// <summary>
		/// Returns the name unlocalized, unlike GetMessageParts, and falls back to the default
		/// entry for unlisted kinds.
		/// </summary>
		public static string GetSeverityName(AlertKind kind)
		{
			string name;
			switch (kind)
			{
				case AlertKind.hs:
					name = "[kj.dna(19948)]";
					break;
				case AlertKind.ht:
					name = "[kj.dna(19786)]";
					break;
				case AlertKind.hz:
					name = "[kj.dna(19409)]";
					break;
				case AlertKind.hu:
					name = "[kj.dna(19355)]";
					break;
				case AlertKind.hy:
					name = "[kj.dna(18829)]";
					break;
				case AlertKind.hv:
					name = "[kj.dna(30560)]";
					break;
				case AlertKind.hw:
					name = "[kj.dna(30484)]";
					break;
				default:
					name = "[kj.dna(30412)]";
					break;
			}
			return name;
		}
		/// <summary>
		/// hs and ht share one set of seven pairs. The default branch's single pair also appears in
		/// every other set except hv's, so most kinds carry it.
		/// </summary>
		private static (string Key, string Value)[] GetFields(AlertKind kind)
		{
			(string Key, string Value)[] fields;
			switch (kind)
			{
				case AlertKind.hs:
				case AlertKind.ht:
					fields = new[] { ("[kj.dna(30433)]", "[kj.dna(30386)]"), ("[kj.dna(30391)]", "[kj.dna(30280)]"), ("[kj.dna(30275)]", "[kj.dna(30162)]"), ("[kj.dna(30191)]", "[kj.dna(30091)]"), ("[kj.dna(30022)]", "[kj.dna(30047)]"), ("[kj.dna(30058)]", "[kj.dna(29995)]"), ("[kj.dna(29990)]", "[kj.dna(30001)]") };
					break;
				case AlertKind.hu:
					fields = new[] { ("[kj.dna(30433)]", "[kj.dna(30386)]"), ("[kj.dna(30391)]", "[kj.dna(30280)]"), ("[kj.dna(30058)]", "[kj.dna(29995)]") };
					break;
				case AlertKind.hy:
					fields = new[] { ("[kj.dna(30433)]", "[kj.dna(30386)]"), ("[kj.dna(30391)]", "[kj.dna(30280)]"), ("[kj.dna(30022)]", "[kj.dna(30047)]"), ("[kj.dna(30058)]", "[kj.dna(29995)]") };
					break;
				case AlertKind.hv:
					fields = new[] { ("[kj.dna(29928)]", "[kj.dna(29920)]"), ("[kj.dna(29941)]", "[kj.dna(29838)]") };
					break;
				case AlertKind.hw:
					fields = new[] { ("[kj.dna(29853)]", "[kj.dna(29871)]"), ("[kj.dna(30058)]", "[kj.dna(29995)]") };
					break;
				default:
					fields = new[] { ("[kj.dna(30058)]", "[kj.dna(29995)]") };
					break;
			}
			return fields;
		}
		public static string BuildPayload(AlertKind kind, bool asJson)
		{
			// The kind's name becomes the JSON wrapper property in one format and the surrounding
			// tag text in the other.
			string name = EndpointKindNames.Instance[kind];
			(string Key, string Value)[] fields = GetFields(kind);
			if (asJson)
			{
				// Yields one property named after the kind, whose object holds each field key with
				// its value as a string.
				return new JObject(new JProperty(name, new JObject(fields.Select(field => new JProperty(field.Key, (object)field.Value))))).ToString();
			}
			// Only the field values pass through SecurityElement.Escape; the kind name and the
			// field keys are inserted exactly as given, so they must already be valid in that
			// position.
			string[] parts = new string[] { "[kj.dna(29815)]", name, "[kj.dna(29813)]", string.Join("[kj.dna(29705)]", fields.Select(field => "[kj.dna(10950)]" + field.Key + "[kj.dna(10872)]" + SecurityElement.Escape(field.Value) + "[kj.dna(10867)]" + field.Key + "[kj.dna(10872)]")), "[kj.dna(29708)]", name, "[kj.dna(29713)]" };
			return string.Concat(parts);
		}
		public static string GetDistinctTokens(AlertKind kind)
		{
			string separator = "[kj.dna(29733)]";
			(string Key, string Value)[] fields = GetFields(kind);
			// The field values come first, followed by two fixed tokens. Distinct then drops
			// repeats and keeps first occurrences in order, so hv yields at most four tokens: its
			// two field values plus the two fixed ones.
			return string.Join(separator, fields.Select(field => field.Value).Concat((IEnumerable<string>)new ArrayEnumerable<string>(new string[] { "[kj.dna(29759)]", "[kj.dna(29642)]" })).Distinct());
		}
		public static string GetTagList(AlertKind kind)
		{
			string separator = "[kj.dna(29687)]";
			// RemoveEmptyEntries discards empty pieces, for example those left by repeated spaces.
			string[] tokens = GetDistinctTokens(kind).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			// Each token must be a key of TokenLabels, because the Dictionary indexer throws
			// KeyNotFoundException for a missing key.
			return string.Join(separator, tokens.Select(token => token + "[kj.dna(10783)]" + Strings.Localize(TokenLabels[token])));
		}
		public static void ApplyMessage(AutomationTask settings, AlertKind kind)
		{
			(string Subject, string Description) parts = GetMessageParts(kind);
			string subject = parts.Subject;
			string description = parts.Description;
			// The type tests run in order and only the first match is written. A task that matches
			// none of them is left unchanged.
			if (settings is EmailTarget email)
			{
				email.jg = subject;
				email.ix = description;
			}
			else if (settings is CredentialLogEntry logEntry)
			{
				// The log entry gets the JSON payload in place of the subject and description
				// computed above.
				logEntry.ix = BuildPayload(kind, true);
			}
			else if (settings is LabelTarget labelTarget)
			{
				labelTarget.iz = GetSeverityName(kind);
			}
			else if (settings is ExecutionTask task)
			{
				// Subject and description are combined into a single label with a fixed separator
				// between them.
				task.Label = subject + "[kj.dna(29685)]" + description;
			}
		}
		/// <summary>
		/// Keys are language codes and lookups use the default, case-sensitive string comparer, so
		/// "pt-BR" matches only with that exact casing.
		/// </summary>
		private static readonly Dictionary<string, string> TokenLabels = new Dictionary<string, string> { ["ru"] = "[kj.dna(29565)]", ["es"] = "[kj.dna(29495)]", ["de"] = "[kj.dna(29262)]", ["fr"] = "[kj.dna(25336)]", ["it"] = "[kj.dna(25235)]", ["ja"] = "[kj.dna(25271)]", ["ko"] = "[kj.dna(25187)]", ["pt-BR"] = "[kj.dna(25105)]", ["cs"] = "[kj.dna(25036)]", ["nl"] = "[kj.dna(25087)]" };
	}
}
