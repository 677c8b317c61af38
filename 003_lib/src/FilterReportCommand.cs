using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class FilterReportCommand : OptionBase
{
    public FilterReportCommand()
    {
        TargetId = -1;
    }

    public override ushort Priority
    {
        get
        {
            return 3;
        }
    }

    protected override ItemProvider Source
    {
        get
        {
            return SettingsProvider;
        }
    }

    public override string Title
    {
        get
        {
            return Resources.GetString(19532);
        }
    }

    protected override string Description
    {
        get
        {
            return Resources.GetString(19528);
        }
    }

    protected override ArgumentSpec[] DefaultArguments
    {
        get
        {
            return new[]
            {
                new ArgumentSpec(Resources.GetString(19564), Resources.GetString(19570))
            };
        }
    }

    public override void Execute(string[] args)
    {
        IEnumerable<Setting> settings = Source.Items.Where(item => item is Setting && Key != item.Key).Select(item => (Setting)item);

        Dictionary<string, object> unknown = ListParser.Split(args[2]).Select(entry => entry.Split('=')).Where(pair => pair.Length != 2 || !settings.Any(setting => setting.Key == pair[0])).ToDictionary(pair => pair[0], pair => (object)pair[1]);

        if (unknown.Any())
        {
            Logger.Log(Resources.GetString(19490));

            Console.WriteLine(Formatter.Serialize<object>(unknown, 2, true, Resources.GetString(17365), null, false));
        }

        Dictionary<string, string> known = ListParser.Split(args[2]).Select(entry => entry.Split('=')).Where(pair => pair.Length == 2 && settings.Any(setting => setting.Key == pair[0])).ToDictionary(pair => pair[0], pair => pair[1]);

        if (!known.Any())
        {
            return;
        }

        new DictionaryEventSubscriber
        {
            Handler = (sender, e) =>
            {
                SettingsTarget target = e.Data.GetTarget(TargetId);

                foreach (Setting setting in settings)
                {
                    if (known.ContainsKey(setting.Key))
                    {
                        setting.Parse(target, known[setting.Key]);
                    }
                }

                e.Data.Save(target);

                BindingFinalizer.Complete(e.Data);
            }
        }.Run();
    }
}
