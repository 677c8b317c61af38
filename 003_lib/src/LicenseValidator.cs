using System;
using System.Threading;

internal sealed class LicenseValidator : LicenseTaskBase
{
    public override ushort Priority => 3;
    public override string Title => "reload";
    protected override string Subtitle => "HOST USERNAME PASSWORD";

    protected override HelpOption[] ConfigEntries => new[]
    {
        new HelpOption("--interval", "INTERVAL")
    };

    public override void Run(string[] args)
    {
        Bootstrapper.Initialize();
        var licenseCheckedWaiter = new AutoResetEvent(false);
        Hub.LicenseChecked += (sender, e) => {
            if (e.Result.Success)
            {
                licenseCheckedWaiter.Set();
                return;
            }
            Hub.LicenseActivated += (activationSender, activation) => {
                Console.WriteLine(activation.Result.Success ?
                    Messages.CommandSucceeded :
                    Messages.Describe(activation.Result.ErrorState));
                licenseCheckedWaiter.Set();
            };
            Console.WriteLine(Messages.PleaseWait);
            Console.WriteLine();
            Hub.ActivateLicense(args[2]);
        };
        Hub.CheckLicense();
        licenseCheckedWaiter.WaitOne();
    }
}
