using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class NumberListOption : CountSettingBase {
	public override string Name => ResourceStrings.Lookup(30137);

	protected override string Description => ResourceStrings.Lookup(30131);

	protected override HelpOption[] Options =>
		new[] {
			new HelpOption(ResourceStrings.Lookup(30105),
						   string.Concat(ResourceStrings.Lookup(30101), string.Join(ResourceStrings.Lookup(30194), FormatSettings.AllowedNumbers)))
		};

	protected override string FormatItem(FormatSettings settings) =>
		CollectionExtensions.IsNullOrEmpty(settings.Numbers) ? string.Empty : string.Join(ResourceStrings.Lookup(30189), settings.Numbers);

	protected override void ApplyTo(FormatSettings settings, string input) {
		string[] parts = StringExtensions.SplitOnComma(input);
		string[] unknown = parts.Where(s => !int.TryParse(s, out int number) || !FormatSettings.AllowedNumbers.Contains(number)).ToArray();

		if (unknown.Any()) {
			Environment.ExitCode = 1;
			ConsoleWriter.WriteWarning(string.Concat(ResourceStrings.Lookup(30184),
													 string.Join(ResourceStrings.Lookup(30152), unknown),
													 ResourceStrings.Lookup(30458)));
		}

		string[] known = parts.Where(s => int.TryParse(s, out int number) && FormatSettings.AllowedNumbers.Contains(number)).ToArray();

		if (known.Any()) {
			settings.Numbers = known.Select(int.Parse).ToArray();
		}
	}
}

internal sealed class StringListOption : CountSettingBase {
	protected override CommandGroup2 Owner => new ListSetting();

	public override string Name => ResourceStrings.Lookup(30144);

	protected override string Description => ResourceStrings.Lookup(30255);

	protected override HelpOption[] Options =>
		new[] {
			new HelpOption(ResourceStrings.Lookup(30210), ResourceStrings.Lookup(30325)) { Note = ResourceStrings.Lookup(31229) }
		};

	protected override string FormatItem(FormatSettings settings) =>
		CollectionExtensions.IsNullOrEmpty(settings.Items) ? string.Empty : string.Join(ResourceStrings.Lookup(31605), settings.Items);

	public override string ResolveValue(SettingBase setting) =>
		string.Format(ResourceStrings.Lookup(31975), ((FormatSettings)setting).Items.Length);

	protected override void ApplyTo(FormatSettings settings, string input) => settings.Items = StringExtensions.SplitOnComma(input);
}

internal sealed class MappedChoiceOption : MarginSettingBase {
	public override string Name => ResourceStrings.Lookup(30217);

	protected override string Description => string.Concat(ResourceStrings.Lookup(30275), Group.Name, ResourceStrings.Lookup(30392));

	protected override HelpOption[] Options =>
		new[] {
			new HelpOption(ResourceStrings.Lookup(30386), MuNameMap.Instance.JoinedValues)
		};

	protected override string FormatItem(EndpointSettings settings) => MuNameMap.Instance[settings.Transport];

	protected override void ApplyTo(EndpointSettings settings, string input) => settings.Transport = MuNameMap.Instance[input];
}

internal sealed class OptionalTextOption : MarginSettingBase {
	public override string Name => ResourceStrings.Lookup(30379);

	protected override string Description => string.Concat(ResourceStrings.Lookup(30363), Group.Name, ResourceStrings.Lookup(30352));

	protected override HelpOption[] Options =>
		new[] {
			new HelpOption(ResourceStrings.Lookup(30337), string.Concat(ResourceStrings.Lookup(30453), Group.Name, ResourceStrings.Lookup(30415))) {
				Choices = new Dictionary<string, string> {
					{ ResourceStrings.Lookup(22046), ResourceStrings.Lookup(1000) }
				}
			}
		};

	protected override string FormatItem(EndpointSettings settings) =>
		settings.IsActive ? ResourceStrings.Lookup(1081) : settings.Host;

	protected override void ApplyTo(EndpointSettings settings, string input) {
		if (string.IsNullOrEmpty(input)) {
			throw new ArgumentException(ResourceStrings.Lookup(1078));
		}

		settings.IsActive = input == ResourceStrings.Lookup(1060);
		settings.Host = input == ResourceStrings.Lookup(1060) ? "" : input;
	}
}

internal sealed class FirstValueOption : MarginSettingBase {
	public override string Name => ResourceStrings.Lookup(30434);

	protected override string Description => string.Concat(ResourceStrings.Lookup(30502), Group.Name, ResourceStrings.Lookup(30499));

	protected override HelpOption[] Options =>
		new[] {
			new HelpOption(ResourceStrings.Lookup(30470), ResourceStrings.Lookup(30591)) {
				Choices = new Dictionary<string, string> {
					{ ResourceStrings.Lookup(30548), ResourceStrings.Lookup(30545) }
				}
			}
		};

	protected override string FormatItem(EndpointSettings settings) =>
		settings.AllAddresses ? ResourceStrings.Lookup(30643) : settings.Addresses.FirstOrDefault();

	protected override void ApplyTo(EndpointSettings settings, string input) {
		if (string.IsNullOrEmpty(input)) {
			throw new ArgumentException(ResourceStrings.Lookup(30632));
		}

		settings.AllAddresses = input == ResourceStrings.Lookup(30622);
		settings.Addresses = new[] { input == ResourceStrings.Lookup(30622) ? "" : input };
	}
}
