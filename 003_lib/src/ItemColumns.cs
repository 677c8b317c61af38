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
                Getter = target => target.c,
                Matcher = (target, accepted) => accepted,
                Setter = (target, value) =>
                {
                    target.c = value;
                    target.auy = ConfigOption.Create(value);
                }
            };

            return result;
        }
    }
}
