internal sealed class EscapedTextOption : MessageOptionBase {
	protected override CommandGroup2 Converter => new TextGroup();

	public override string Title => ResourceStrings.Lookup(30804);

	protected override string Hint => ResourceStrings.Lookup(31150);

	protected override HelpOption[] Options =>
		new[] {
			new HelpOption(ResourceStrings.Lookup(31130), ResourceStrings.Lookup(31120))
		};

	protected override string FormatValue(MessageSettings settings) => settings.Text;

	public override string DisplayText(SettingBase setting) =>
		string.Format(ResourceStrings.Lookup(31249), new HostInfo(FormatItem(setting)).DisplayName);

	protected override void ParseValue(MessageSettings settings, string input) {
		settings.HasCustomText = true;
		settings.CustomText = input.Replace(ResourceStrings.Lookup(31243), ResourceStrings.Lookup(32185))
								   .Replace(ResourceStrings.Lookup(32180), ResourceStrings.Lookup(32183))
								   .Replace(ResourceStrings.Lookup(32177), ResourceStrings.Lookup(32172));

		if (settings.CustomText.Length == 0) {
			settings.CustomText = null;
		}
	}
}

internal sealed class ChoiceOption : MessageOptionBase {
	public override string Title => ResourceStrings.Lookup(30889);

	protected override string Hint => ResourceStrings.Lookup(30947);

	protected override HelpOption[] Options => CreateOptions(ResourceStrings.Lookup(31038), true, ResourceStrings.Lookup(30982));

	protected override string FormatValue(MessageSettings settings) => BooleanSelector.Instance[settings.IsEnabled];

	protected override void ParseValue(MessageSettings settings, string input) => settings.IsEnabled = BooleanSelector.Instance[input];
}

internal sealed class SelectOption : MessageOptionBase {
	public override string Title => ResourceStrings.Lookup(30789);

	protected override string Hint => ResourceStrings.Lookup(30867);

	protected override HelpOption[] Options => CreateOptions(ResourceStrings.Lookup(31827), true, null);

	protected override string FormatValue(MessageSettings settings) => BooleanSelector.Instance[settings.IsRequired];

	protected override void ParseValue(MessageSettings settings, string input) => settings.IsRequired = BooleanSelector.Instance[input];
}
