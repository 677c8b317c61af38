using System;
using System.Globalization;
using System.Linq;

sealed class FieldColumnMap : BindingCollection<UserProfile>
{
    public override Binding<UserProfile>[] Bindings => new[]
    {
        new Binding<UserProfile>
        {
            Key = ResourceStrings.Lookup(25439),
            Description = ResourceStrings.Lookup(25709),
            Setter = (profile, value) => profile.IsEnabled = BooleanSelector.Instance[value]
        }
    };
}

abstract class ValidatedMapping<T> : BindingCollection<T>
{
    public virtual void ValidateRequired(T record, bool strict)
    {
        string[] missing = Bindings
            .Where(x => x.Matcher != null && x.Matcher(record, strict) && string.IsNullOrWhiteSpace(x.Getter(record)))
            .Select(x => x.Key)
            .ToArray();
        if (missing.Any())
            throw new ArgumentException(ResourceStrings.Lookup(25701) + string.Join(ResourceStrings.Lookup(25916), missing));
    }

    protected ValidatedMapping() { }
}

sealed class PrimaryRecordMap : ValidatedMapping<PrimaryRecord>
{
    public override Binding<PrimaryRecord>[] Bindings => new[]
    {
        new Binding<PrimaryRecord>
        {
            Key = ResourceStrings.Lookup(25677),
            Description = ResourceStrings.Lookup(25884),
            Getter = record => record.Name,
            Matcher = (record, strict) => true,
            Setter = (record, value) => record.Name = value
        },
        new Binding<PrimaryRecord>
        {
            Key = ResourceStrings.Lookup(25878),
            Description = ResourceStrings.Lookup(25875),
            Getter = record => record.Senders,
            Matcher = (record, strict) => true,
            Setter = (record, value) => record.Senders = value
        },
        new Binding<PrimaryRecord>
        {
            Key = ResourceStrings.Lookup(25864),
            Description = ResourceStrings.Lookup(25867),
            Getter = record => record.Recipients,
            Matcher = (record, strict) => true,
            Setter = (record, value) => record.Recipients = value
        },
        new Binding<PrimaryRecord>
        {
            Key = ResourceStrings.Lookup(25857),
            Description = ResourceStrings.Lookup(27602),
            Getter = record => record.Subject,
            Matcher = (record, strict) => true,
            Setter = (record, value) => record.Subject = value
        },
        new Binding<PrimaryRecord>
        {
            Key = ResourceStrings.Lookup(27705),
            Description = ResourceStrings.Lookup(28229),
            Getter = record => record.Note,
            Matcher = (record, strict) => true,
            Setter = (record, value) => record.Note = value.Replace(ResourceStrings.Lookup(25862), ResourceStrings.Lookup(25956)).Replace(ResourceStrings.Lookup(25958), ResourceStrings.Lookup(25953))
        }
    };

    public override void ValidateRequired(PrimaryRecord record, bool strict)
    {
        base.ValidateRequired(record, strict);
        if (!EmailValidator.IsValidEmailList(record.Senders) || !EmailValidator.IsValidEmailList(record.Recipients))
            throw new ArgumentException(ResourceStrings.Lookup(28369));
    }
}

sealed class SecondaryRecordMap : ValidatedMapping<SecondaryRecord>
{
    public override Binding<SecondaryRecord>[] Bindings => new[]
    {
        new Binding<SecondaryRecord>
        {
            Key = ResourceStrings.Lookup(30822),
            Description = ResourceStrings.Lookup(31301),
            Getter = record => record.Name,
            Matcher = (record, strict) => true,
            Setter = (record, value) => record.Name = value
        },
        new Binding<SecondaryRecord>
        {
            Key = ResourceStrings.Lookup(31360),
            Description = ResourceStrings.Lookup(31483),
            Setter = (record, value) => record.IsActive = BooleanSelector.Instance[value]
        },
        new Binding<SecondaryRecord>
        {
            Key = ResourceStrings.Lookup(31513),
            Description = ResourceStrings.Lookup(31587),
            Getter = record => record.Address,
            Matcher = (record, strict) => record.IsActive,
            Setter = (record, value) => record.Address = value
        },
        new Binding<SecondaryRecord>
        {
            Key = ResourceStrings.Lookup(31692),
            Description = ResourceStrings.Lookup(31682),
            Getter = record => record.Setting,
            Matcher = (record, strict) => record.IsActive & strict,
            Setter = (record, value) =>
            {
                record.Setting = value;
                record.ParsedSetting = ConfigOption.Create(value);
            }
        },
        new Binding<SecondaryRecord>
        {
            Key = ResourceStrings.Lookup(31753),
            Description = ResourceStrings.Lookup(31863),
            Setter = (record, value) => record.Note = value.Replace(ResourceStrings.Lookup(25974), ResourceStrings.Lookup(20653)).Replace(ResourceStrings.Lookup(23227), ResourceStrings.Lookup(23222))
        }
    };
}

sealed class TertiaryRecordMap : ValidatedMapping<TertiaryRecord>
{
    public override Binding<TertiaryRecord>[] Bindings => new[]
    {
        new Binding<TertiaryRecord>
        {
            Key = ResourceStrings.Lookup(25977),
            Description = ResourceStrings.Lookup(29910),
            Getter = record => record.Name,
            Matcher = (record, strict) => true,
            Setter = (record, value) => record.Name = value
        },
        new Binding<TertiaryRecord>
        {
            Key = ResourceStrings.Lookup(30619),
            Description = ResourceStrings.Lookup(30608),
            Setter = (record, value) => record.Value = value
        },
        new Binding<TertiaryRecord>
        {
            Key = ResourceStrings.Lookup(30602),
            Description = ResourceStrings.Lookup(30714),
            Setter = (record, value) => record.Number = int.Parse(value, CultureInfo.InvariantCulture)
        },
        new Binding<TertiaryRecord>
        {
            Key = ResourceStrings.Lookup(30670),
            Description = ResourceStrings.Lookup(30779),
            Setter = (record, value) =>
            {
                if (!string.Equals(value, ResourceStrings.Lookup(25969), StringComparison.OrdinalIgnoreCase) && !string.Equals(value, ResourceStrings.Lookup(26047), StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException(ResourceStrings.Lookup(26099));
                record.Enabled = BooleanSelector.Instance[value];
            }
        }
    };
}
