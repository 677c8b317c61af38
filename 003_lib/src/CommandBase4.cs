using System;
using System.Linq;

abstract class CommandBase4 : Command
{
    public override ushort ArgumentCount { get { return 2; } }
    public override string Name { get { return ResourceStrings.Lookup(12495); } }

    public override void Initialize() {}

    protected void WriteTable(AddressRule[] rules)
    {
        if (CollectionExtensions.IsNullOrEmpty(rules)) return;
        var width = rules.Select(rule => rule.DisplayTarget.Length).Max();

        Console.WriteLine(ResourceStrings.Lookup(12678) + ResourceStrings.Lookup(13202).PadRight(width) + ResourceStrings.Lookup(13194));

        for (int index = 0; index < rules.Length; index++)
        {
            var rule = rules[index];

            Console.WriteLine(rule.DisplayTarget.PadRight(width) + ResourceStrings.Lookup(12562) + rule.Description);
        }
    }
}
