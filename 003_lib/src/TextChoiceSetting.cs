using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class TextChoiceSetting : RuleSettingBase {
    public override string Title => Localizer.Get(17735);

    protected override string Hint => Localizer.Get(17719);

    protected override CommandOption[] Choices =>
        new CommandOption[] {
            new CommandOption(Localizer.Get(18097), Localizer.Get(18054)) {
                Values = new Dictionary<string, string> { { Localizer.Get(17998), Localizer.Get(17995) } }
            },
        };

    protected override string ReadValue(RuleEntry entry) {
        if (!entry.UseDefault) {
            return entry.Values.FirstOrDefault();
        }
        return Localizer.Get(17981);
    }

    protected override void WriteValue(RuleEntry entry, string value) {
        if (string.IsNullOrEmpty(value)) {
            throw new ArgumentException(Localizer.Get(17934));
        }
        entry.UseDefault = value == Localizer.Get(17944);
        entry.Values = new string[] { value == Localizer.Get(17944) ? "" : value };
    }
}
