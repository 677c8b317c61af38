#pragma warning disable CA1812
internal sealed class ItemColumns : ValidatedMapping<ItemTarget>
{
    public override Binding<ItemTarget>[] Bindings
    {
        get
        {
            var result = new Binding<ItemTarget>[1];

            result[0] = new Binding<ItemTarget>
            {
                Key = ResourceStrings.Lookup(25964),
                Description = ResourceStrings.Lookup(31271),
                Getter = target => target.Name,
                Matcher = (target, accepted) => accepted,
                Setter = (target, value) =>
                {
                    target.Name = value;
                    target.Option = ConfigOption.Create(value);
                }
            };

            return result;
        }
    }
}
