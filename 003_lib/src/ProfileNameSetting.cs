using System;
using System.Collections.Generic;

internal sealed class ProfileNameSetting : ProfileSettingBase {
    public override string Title => Localizer.Get(18582);

    protected override string Hint => string.Concat(Localizer.Get(18534), Store.Name, Localizer.Get(18494));

    protected override CommandOption[] Choices =>
        new CommandOption[] {
            new CommandOption(Localizer.Get(18442), string.Concat(Localizer.Get(18893), Store.Name, Localizer.Get(18900))) {
                Values = new Dictionary<string, string> { { Localizer.Get(18831), Localizer.Get(18824) } }
            },
        };

    protected override string ReadValue(ProfileEntry entry) {
        if (!entry.UseDefaultName) {
            return entry.Name;
        }
        return Localizer.Get(18790);
    }

    protected override void WriteValue(ProfileEntry entry, string value) {
        if (string.IsNullOrEmpty(value)) {
            throw new ArgumentException(Localizer.Get(18815));
        }
        entry.UseDefaultName = value == Localizer.Get(19596);
        entry.Name = value == Localizer.Get(19596) ? "" : value;
    }
}
