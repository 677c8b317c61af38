using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// WhoUs command.
/// </summary>
internal sealed class TableReportCommand : CommandBase {

	/// <summary>
	/// Routing all output through this delegate keeps the report code independent of the console,
	/// so every line goes out the same way.
	/// </summary>
	private readonly Action<string> writeLine = line => Console.WriteLine(line);

	/// <see cref="KeyedItem.CommandId" />
	public override ushort CommandId { get { return 2; } }

	/// <see cref="KeyedItem.Name" />
	public override string Name { get { return "whous"; } }

	/// <see cref="CommandBase.Usage" />
	protected override string Usage { get { return null; } }

	/// <see cref="CommandBase.Options" />
	protected override CommandOption[] Options { get { return new CommandOption[0]; } } // no arguments

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		new jc { akn = j, akp = (_, d) => { ListItem.anp = d.a.t.h; } }.ad();
		new du { ako = false, akp = (_, d) => Report(CommandBase.b(d.anq)) }.ad();
	}

	/// <summary>
	/// Formats parsed events.
	/// </summary>
	private void Report(ListItem[] items) {
		// Prints the count even when it is zero; the table itself is skipped when no events were
		// parsed.
		writeLine(string.Format("Parsed {0} events:", items.Count()));
		if (items.Count() > 0) {
			// The header row is part of the width calculation, so a column is never narrower than
			// its title.
			List<Tuple<string, string, string, string, string>> rows = new List<Tuple<string, string, string, string, string>> {new Tuple<string, string, string, string, string> ("Date/time", "Status", "Source", "Username", "Hostname")};
			rows.AddRange(items.Select((m) => new Tuple<string, string, string, string, string> (m.anm.auh.h(), m.ann.ToString(), m.i_.ToString(), m.anm.i, m.anm.j)));
			// Each width is the longest cell in that column plus three spaces; for cells of length
			// 8 and 19, the column is 22 wide.
			int width1 = rows.Select((m) => m.Item1.Length).Max() + 3; // figure out how much space we would need for each column
			int width2 = rows.Select((m) => m.Item2.Length).Max() + 3;
			int width3 = rows.Select((m) => m.Item3.Length).Max() + 3;
			int width4 = rows.Select((m) => m.Item4.Length).Max() + 3;
			int width5 = rows.Select((m) => m.Item5.Length).Max() + 3;
			// Together with the single joining space, adjacent columns are always separated by at
			// least four spaces.
			foreach (Tuple<string, string, string, string, string> line in rows) { // left-align columns
				writeLine(rightPad(line.Item1, width1) + " " + rightPad(line.Item2, width2) + " " + rightPad(line.Item3, width3) + " " + rightPad(line.Item4, width4) + " " + rightPad(line.Item5, width5));
			}
		}
	}

	/// <summary>
	/// Adds trailing whitespace to a string until it's the requested minimum length.
	/// </summary>
	private static string rightPad(string s, int length) {
		// Strings already at or over the requested length come back unchanged, never truncated.
		if (s.Length < length) {
			return s + new string(' ', (length - s.Length));
		} else {
			return s;
		}
	}
}
