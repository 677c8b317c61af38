using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Unblock commandline.
/// </summary>
internal sealed class TargetCommand : CommandBase {

	private static readonly oj[] supportedTargets = new oj[] { oj.a, oj.b, oj.c, oj.d };

	/// <see cref="KeyedItem.CommandId" />
	public override ushort CommandId { get { return 3; } }

	/// <see cref="KeyedItem.Name" />
	public override string Name { get { return "unblock"; } }

	/// <see cref="CommandBase.Usage" />
	protected override string Usage { get { return "Test mode verifies whether the specified block(s) would have already expired by now. No changes are saved."; } }

	/// <see cref="CommandBase.Options" />
	protected override CommandOption[] Options { get { return new [] { new CommandOption ("rules", "JSON array of rule objects to match. A block matches if it matches any rule."), new CommandOption ("addr[ port[ username]]", "Shell-style AddressFamily+SocketType+ProtocolType+addr[+port[+username]] to match. Use quotes for built-in shell expansion. Separate multiple with this program's platform-specific path separator. Default comparison for address is CIDR, then CEI.; default comparison for port is equality, then CEI.; default comparison for username is equality. " + string.Join(", ", supportedTargets.Select(m => ok.c[m].ToLowerInvariant()))){ d = false, c = "--test" }}; } }

	/// <summary>
	/// Converts the arguments into a <see cref="oj" />; otherwise throws.
	/// </summary>
	/// <exception cref="ArgumentException">Failed to parse the arguments as <see cref="oj" />.</exception>
	public static oj ParseTarget(string[] args) {
		// A trailing "--test" is left out of the count, so the same token counts work with or
		// without it.
		switch (args.Length - (args.LastOrDefault() == "--test" ? 1 : 0)) {
		// Three tokens mean no subtoken was given, so the default target is returned.
		case 3:
			return oj.d;
		case 4:
			// With four tokens the third must be "--test"; any other value is rejected.
			if (args[2] != "--test") { throw new ArgumentException("1st argument must be either \"--test\" or a single shell token; there may be at most 4 tokens"); }
			break;
		default:
			throw new ArgumentException("1st argument must be either \"--test\" or a single shell token; there may be at most 4 tokens");
		}

		// An unknown subtoken is not accepted here; the lookup has to succeed first, then the
		// membership check limits it to the supported targets.
		oj target = ok.c[args[3]];
		if (!supportedTargets.Contains(target)) {
			throw new ArgumentException("invalid value for subtoken");
		}
		return target;
	}

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		oj target = ParseTarget(args);
		// Runs before test mode and rule parsing, so both paths go through it.
		ThreadUtil.a(10000);
		// This compares the third token itself, so the test branch applies only when "--test" sits
		// there, not only at the end.
		if ("--test" == args[2]) {
			using (Waiter waiter = new Waiter(null)) {
				// The handler is removed in the finally block, so a failed or timed-out wait does
				// not leave it attached to the shared event.
				EventHandler handler = (sender, e) => waiter.c(() => { }, true);
				Journal.amn += handler;
				try {
					Journal.ac(target);
					// Waits up to 30 seconds for the event to fire.
					waiter.d(30000);
				} finally {
					Journal.amn -= handler;
				}
			}
			return;
		}
		pb[] rules = base.a(args[2]);
		// An empty rule list ends the command without fetching any items.
		if (!rules.Any()) { return; }
		new du { ako = false, akp = (_, d) => Apply(rules, d.anq) }.ad();
	}

	/// <summary>
	/// Applies the command to the items matching any of the rules.
	/// </summary>
	private static void Apply(pb[] rules, ListItem[] items) {
		// Rules with no matching item are reported, and the exit code is set to 1, but matching
		// items are still processed.
		IEnumerable<pb> missing = rules.Where(r => !items.Any(m => m.anm.auh == r));
		if (missing.Any()) {
			Environment.ExitCode = 1;
			Logger.b("Use \"monitor\" to monitor " + String.Join(", ", missing) + " first! Operation not attempted.");
		}
		ListItem[] matching = items.Where(m => rules.Contains(m.anm.auh)).ToArray();
		if (matching.Any()) { Journal.ab(matching); }
	}
}
