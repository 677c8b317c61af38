/*
 * Base for console commands that turn their arguments into an action on AppSettings2 and run it
 * through an event waiter. Execute calls CreateAction first, so argument parsing and validation
 * errors are thrown before any waiter starts. The waiter passes settings to the action through
 * Succeeded and reports the end through Finished. PromptsByDefault picks the waiter type, decides
 * whether arguments are required, and decides whether settings are saved after the action runs.
 */
using System;

internal abstract class AppCommand : CommandWithHelp
{
	private ConsoleApp owner;

	public abstract Action<AppSettings2> CreateAction(string[] args);
	protected AppCommand(ConsoleApp plugin)
	{
		this.owner = plugin;
	}

	protected ConsoleApp Owner
	{
		get
		{
			return this.owner;
		}
	}

	protected override CommandGroup2 Host
	{
		get
		{
			return this.owner;
		}
	}

	/// <summary>
	/// Counts the options plus two leading entries, so a command with one option expects 3.
	/// </summary>
	public override ushort ArgumentCount
	{
		get
		{
			return (ushort)(this.Options.Length + 2);
		}
	}

	public override bool RequiresArguments
	{
		get
		{
			return this.PromptsByDefault;
		}
	}

	protected virtual bool PromptsByDefault
	{
		get
		{
			return false;
		}
	}

	public override bool HasEnoughArguments(string[] args)
	{
		bool flag = !base.HasEnoughArguments(args);
		bool result;
		if (flag)
		{
			result = false;
		}
		else
		{
			// One extra trailing "/host" is allowed: with ArgumentCount 3, four args pass only if
			// the last is "/host", and five always throw.
			bool flag2 = args.Length > this.ArgumentCount && (args.Length != this.ArgumentCount + 1 || args[args.Length - 1] != "/host");
			if (flag2)
			{
				throw new ArgumentException("You have specified too many arguments.");
			}
			result = true;
		}
		return result;
	}

	public override void Execute(string[] args)
	{
		AppCommand.ExecutionContext context = new AppCommand.ExecutionContext();
		context.Command = this;
		context.Callback = this.CreateAction(args);
		EventWaiter<SettingsEventArgs> waiter;
		bool flag = !this.PromptsByDefault;
		if (flag)
		{
			waiter = new EventSubscriber();
		}
		else
		{
			waiter = new ApplyRunner();
		}
		waiter.Enabled = base.IsEnabled;
		waiter.Succeeded = new EventHandler<SettingsEventArgs>(context.OnResult);
		waiter.Finished = new EventHandler<SettingsEventArgs>(context.OnCompleted);
		waiter.RunAndWait();
	}

	private sealed class ExecutionContext
	{
		public Action<AppSettings2> Callback;
		public AppCommand Command;

		internal void OnResult(object sender, SettingsEventArgs e)
		{
			this.Callback(e.Settings);
			// Only prompting commands save the settings their action changed.
			bool flag = this.Command.PromptsByDefault;
			if (flag)
			{
				EventHub.SaveSettings(e.Settings);
			}
		}

		internal void OnCompleted(object sender, SettingsEventArgs e)
		{
			bool flag = this.Command.Owner.IsVerbose;
			if (flag)
			{
				Console.WriteLine(ResourceStrings.Lookup(11500));
			}
		}
	}
}
