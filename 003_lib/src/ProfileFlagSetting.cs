using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ProfileFlagSetting : ProfileSettingBase {
    public override string Title => Localizer.Get(21732);

    protected override string Hint => string.Concat(Localizer.Get(21711), Store.Name, Localizer.Get(21704));

    protected override CommandOption[] Choices =>
        new CommandOption[] {
            new CommandOption(Localizer.Get(23242), Localizer.Get(23251)) {
                Values = new Dictionary<string, string> { { Localizer.Get(23180), Localizer.Get(23177) } }
            },
        };

    protected override string ReadValue(ProfileEntry entry) {
        if (!entry.UseDefault) {
            return entry.Values.FirstOrDefault();
        }
        return Localizer.Get(23143);
    }

    protected override void WriteValue(ProfileEntry entry, string value) {
        if (string.IsNullOrEmpty(value)) {
            throw new ArgumentException(Localizer.Get(23136));
        }
        entry.UseDefault = value == Localizer.Get(23126);
        entry.Values = new string[] { value == Localizer.Get(23126) ? "" : value };
    }
}
