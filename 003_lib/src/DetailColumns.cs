#pragma warning disable CA1812
internal sealed class DetailColumns : ValidatedMapping<EntryTarget>
{
    public override Binding<EntryTarget>[] Bindings
    {
        get
        {
            var result = new Binding<EntryTarget>[3];

            result[0] = new Binding<EntryTarget>
            {
                Key = ResourceStrings.Lookup(25955),
                Description = ResourceStrings.Lookup(26134),
                Getter = target => target.Name,
                Matcher = (target, accepted) => accepted,
                Setter = (target, value) =>
                {
                    target.Name = value;
                    target.Option = ConfigOption.Create(value);
                }
            };

            result[1] = new Binding<EntryTarget>
            {
                Key = ResourceStrings.Lookup(26118),
                Description = ResourceStrings.Lookup(26238),
                Getter = target =>
                {
                    var row = target.Row;
                    if (row == null)
                    {
                        return null;
                    }

                    return row.Value;
                },
                Matcher = (target, accepted) => true,
                Setter = (target, value) =>
                {
                    if (target.Row == null)
                    {
                        target.Row = new TableRow();
                    }

                    target.Row.Value = value;
                }
            };

            result[2] = new Binding<EntryTarget>
            {
                Key = ResourceStrings.Lookup(31337),
                Description = ResourceStrings.Lookup(31315),
                Getter = target => target.Note,
                Matcher = (target, accepted) => true,
                Setter = (target, value) =>
                {
                    target.Note = value.Replace(ResourceStrings.Lookup(26044), ResourceStrings.Lookup(26172)).Replace(ResourceStrings.Lookup(26165), ResourceStrings.Lookup(26160));
                }
            };

            return result;
        }
    }
}
