using System;
using System.Threading;

sealed class CommandRunner : CommandBase
{
    public override ushort Order => 3;

    public override string Name => Localizer.a(20556);

    protected override string Summary => Localizer.a(20574);

    protected override CommandOption[] Options
    {
        get => new[]{
            new CommandOption(Localizer.a(20490), Localizer.a(22841)),
        };
    }

    public override void Execute(string[] args)
    {
        Initializer.a();
        var reset = new AutoResetEvent(false);

        void onSignalled(object sender, ResultEventArgs e)
        {
            if (e.a.g)
            {
                reset.Set();
                return;
            }

            Finisher.ca += (object s, ResultEventArgs r) =>
            {
                Console.WriteLine(r.a.g ? Messages.b : Messages.a(r.a.aez));
                reset.Set();
            };
            Console.WriteLine(Messages.afb);
            Console.WriteLine();
            Finisher.i(args[2]);
        }

        Finisher.bz += onSignalled;
        Finisher.g();
        reset.WaitOne();
    }
}
