using System;

/// <summary>
/// One value of the program's own settings (AppConfig), read with get and changed with set.
/// </summary>
internal abstract class AppConfigSetting : ServiceCommand
{
	protected override CommandGroup2 Group => new CommandCatalog();

	protected override HelpOption[] Options => CreateOptions(Description, false, null);
}

internal abstract class AppConfigFlagSetting : AppConfigSetting
{
	protected abstract ConfigNode Node(AppConfig config);

	protected override HelpOption[] Options => CreateOptions(Description, true, null);

	public override string FormatItem(AppConfig config) => BooleanSelector.Instance[Node(config).BoolValue];

	public override void ApplyTo(AppConfig config, string value) => Node(config).BoolValue = BooleanSelector.Instance[value];
}

internal abstract class AppConfigTextSetting : AppConfigSetting
{
	protected abstract ConfigNode Node(AppConfig config);

	public override string FormatItem(AppConfig config) => Node(config).Text ?? string.Empty;

	public override void ApplyTo(AppConfig config, string value) => Node(config).Text = value;
}

internal sealed class RetryCountSetting : AppConfigFlagSetting
{
	public override string Name => "retry";

	protected override string Description => "Whether a failed request is tried again.";

	protected override ConfigNode Node(AppConfig config) => config.AllowRetry;
}

internal sealed class FormattedSetting : AppConfigFlagSetting
{
	public override string Name => "compress";

	protected override string Description => "Whether saved data is compressed.";

	protected override ConfigNode Node(AppConfig config) => config.Compress;
}

internal sealed class ThemeSetting2 : AppConfigFlagSetting
{
	public override string Name => "trace";

	protected override string Description => "Whether the program traces its work.";

	protected override ConfigNode Node(AppConfig config) => config.Trace;
}

internal sealed class DefaultDirectorySetting : AppConfigTextSetting
{
	public override string Name => "prefix";

	protected override string Description => "Text put before each output line.";

	protected override ConfigNode Node(AppConfig config) => config.Prefix;
}

internal sealed class PreferredLanguageSetting : AppConfigTextSetting
{
	public override string Name => "suffix";

	protected override string Description => "Text put after each output line.";

	protected override ConfigNode Node(AppConfig config) => config.Suffix;
}

internal sealed class CultureListSetting : AppConfigSetting
{
	public override string Name => "level";

	protected override string Description => "Level of the program's output: " + string.Join(", ", Enum.GetNames(typeof(LevelKind))) + ".";

	public override string FormatItem(AppConfig config) => config.Mode.ToString();

	public override void ApplyTo(AppConfig config, string value) => config.Mode = LevelTable.Map[value];
}
