using System;
using System.Threading;

internal sealed class StatusReporter : LicenseTaskBase
{
    public override ushort Weight => 2;
    public override string Caption => Strings.Get(17547);

    public override void Run(string[] args)
    {
        Bootstrapper.Initialize();
        var licenseCheckedWaiter = new AutoResetEvent(false);
        Hub.LicenseChecked += (sender, e) => {
            Console.WriteLine(e.Result.Message);
            licenseCheckedWaiter.Set();
        };
        Hub.CheckLicense();
        licenseCheckedWaiter.WaitOne();
    }
}
