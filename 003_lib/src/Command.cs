using System;
using System.Linq;

/// <summary>
/// One command of a group. A group reads args[1] as the command word and hands the whole array on,
/// so args[0] is the group word, args[1] the command word and args[2..] the command's own arguments.
/// ArgumentCount counts the words from args[0] on.
/// </summary>
internal abstract class Command
{
	public abstract string Name { get; }

	public virtual ushort ArgumentCount => 2;

	public virtual bool RequiresArguments => false;

	public bool IsEnabled { get; set; }

	// The group that holds the command, under the names its subclasses give it.
	protected virtual CommandGroup2 Group => null;
	protected virtual CommandGroup2 CommandFactory => null;
	protected virtual CommandGroup2 NextCommand => null;
	protected virtual CommandGroup2 Factory => null;
	protected virtual CommandGroup2 Catalog => null;
	protected virtual CommandGroup2 Converter => null;
	protected virtual CommandGroup2 Runner => null;
	protected virtual CommandGroup2 Owner => null;
	protected virtual CommandGroup2 Host => null;
	protected virtual CommandGroup2 Executor => null;
	protected virtual CommandGroup2 CreateParser => null;
	protected virtual CommandGroup2 CreateHandler => null;

	internal CommandGroup2 Parent => Group ?? CommandFactory ?? NextCommand ?? Factory ?? Catalog ?? Converter ?? Runner ?? Owner ?? Host ?? Executor ?? CreateParser ?? CreateHandler;

	public virtual void Initialize()
	{
	}

	/// <summary>
	/// True when these arguments take one value more than ArgumentCount.
	/// </summary>
	public virtual bool AcceptsArguments(string[] args)
	{
		return false;
	}

	public virtual bool HasEnoughArguments(string[] args)
	{
		return args.Length >= ArgumentCount + (AcceptsArguments(args) ? 1 : 0);
	}

	/// <summary>
	/// Runs when the command word is given without enough arguments.
	/// </summary>
	public virtual void Run()
	{
		Execute();
	}

	public virtual void Execute()
	{
		PrintHelp();
	}

	public abstract void Execute(string[] args);

	protected virtual string UsageText
	{
		get
		{
			var parent = Parent;
			return (parent == null ? string.Empty : parent.Name + " ") + Name;
		}
	}

	public virtual void PrintHelp()
	{
		Console.WriteLine(UsageText);
	}
}

internal abstract class CommandWithHelp : Command
{
	protected virtual string Description => null;

	protected virtual HelpOption[] Options => Array.Empty<HelpOption>();

	protected string OptionsText
	{
		get
		{
			var options = (Options ?? Array.Empty<HelpOption>()).Where(o => o != null && o.Visible);
			return string.Concat(options.Select(o => o.Required ? " <" + o.Name + ">" : " [" + o.Name + "]"));
		}
	}

	protected override string UsageText => base.UsageText + OptionsText;

	/// <summary>
	/// Marks text for ConsoleWriter.WriteMarkup to print in cyan.
	/// </summary>
	protected string FormatHeader(string text)
	{
		return "&color;&lt;" + ConsoleColor.Cyan + "]" + text + "&color;&gt;";
	}

	/// <summary>
	/// The single value option of a setting; a yes/no value lists the two accepted words.
	/// </summary>
	protected HelpOption[] CreateOptions(string description, bool isBoolean, string note)
	{
		var option = new HelpOption("value", description) { Note = note };
		if (isBoolean)
		{
			var words = BooleanSelector.Instance;
			option.Choices = new System.Collections.Generic.Dictionary<string, string> { { words[true], "yes" }, { words[false], "no" } };
		}
		return new[] { option };
	}

	public override void PrintHelp()
	{
		base.PrintHelp();
		if (!string.IsNullOrEmpty(Description))
			Console.WriteLine(Description);
		foreach (var option in Options ?? Array.Empty<HelpOption>())
		{
			if (option == null || !option.Visible)
				continue;
			Console.WriteLine("  " + option.Name + "  " + option.Description);
			if (!string.IsNullOrEmpty(option.Note))
				Console.WriteLine("      " + option.Note);
			if (!string.IsNullOrEmpty(option.DefaultValue))
				Console.WriteLine("      = " + option.DefaultValue);
			if (option.Choices != null)
				foreach (var choice in option.Choices)
					Console.WriteLine("      " + choice.Key + "  " + choice.Value);
		}
	}
}

internal sealed class HelpOption
{
	public HelpOption(string name, string description)
	{
		Name = name;
		Description = description;
	}

	public string Name { get; }

	public string Description { get; }

	public bool Required { get; set; } = true;

	public string Note { get; set; }

	public string DefaultValue { get; set; }

	public bool Visible { get; set; } = true;

	public System.Collections.Generic.Dictionary<string, string> Choices { get; set; }
}

/// <summary>
/// A named set of commands. Run reads args[1] as the command word and hands the same array to it.
/// </summary>
internal abstract class CommandGroup2
{
	public abstract string Name { get; }

	public abstract Command[] Commands { get; }

	public bool IsEnabled { get; set; }

	public virtual void PrintCommands()
	{
		foreach (var command in Commands)
			Console.WriteLine(Name + " " + command.Name);
	}

	public virtual void Run(string[] args)
	{
		if (args.Length < 2)
		{
			PrintCommands();
			return;
		}

		var command = Commands.FirstOrDefault(c => string.Equals(c.Name, args[1], StringComparison.OrdinalIgnoreCase));
		if (command == null)
		{
			Environment.ExitCode = 1;
			ConsoleWriter.WriteWarning("Unknown command: " + args[1] + Environment.NewLine);
			PrintCommands();
			return;
		}

		command.IsEnabled = IsEnabled;
		try
		{
			command.Initialize();
			if (!command.HasEnoughArguments(args))
			{
				Environment.ExitCode = 1;
				command.Run();
				return;
			}
			command.Execute(args);
		}
		catch (Exception e)
		{
			Environment.ExitCode = 1;
			ConsoleWriter.WriteWarning(e.Message + Environment.NewLine);
		}
	}
}
