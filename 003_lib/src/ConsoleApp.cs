/// <summary>
/// Abstract command group whose subclasses supply how the settings text is read (ReadValue) and
/// written back (Apply). Each read of Commands builds eight new command objects bound to this
/// instance, and CreateParser wraps a text in a HostInfo editor.
/// </summary>
internal abstract class ConsoleApp : CommandGroup2
{
	public abstract void Apply(AppSettings2 settings, string text);

	public abstract void Run(AppSettings2 settings);

	public abstract string ReadValue(AppSettings2 settings);

	public override Command[] Commands
	{
		get
		{
			return new Command[]
			{
				new HelpCommand(this),
				new TextCommand(this),
				new ReplaceCommand2(this),
				new RemoveCommand(this),
				new ReplayFileCommand(this),
				new ExportFileCommand(this),
				new ResetCommand2(this),
				new ListCommand2(this)
			};
		}
	}

	public virtual bool IsVerbose
	{
		get
		{
			return true;
		}
	}

	public virtual string CommandName
	{
		get
		{
			return "hosts";
		}
	}

	public virtual string CommandKey
	{
		get
		{
			return "1";
		}
	}

	public virtual TextEditor CreateParser(string hostFile)
	{
		return new HostInfo(hostFile);
	}

	protected ConsoleApp()
	{
	}
}
