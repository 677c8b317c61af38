using System;
using System.Threading;

internal sealed class WaitCommand : CommandBase {
    public override ushort Priority => 2;

    public override string Title => Localizer.Get(20644);

    public override void Execute(string[] args) {
        Initializer.Initialize();
        AutoResetEvent done = new AutoResetEvent(false);
        Finisher.Completed += (sender, e) => {
            OperationResult result = e.Result;
            if (result.Succeeded) {
                Console.WriteLine(Localizer.Get(20641));
                done.Set();
            }
            if (!result.Succeeded) {
                if (result.ErrorCount == 0u) {
                    Console.WriteLine(Localizer.Get(20620));
                }
                if (result.ErrorCount > 0u) {
                    Console.WriteLine(string.Format(Localizer.Get(20630), result.ErrorCount));
                }
                done.Set();
            }
        };
        Finisher.Run();
        done.WaitOne();
    }
}
