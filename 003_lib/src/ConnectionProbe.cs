using System;
using System.Threading;
using draleza.lib.licensing;

internal sealed class ConnectionProbe : LicenseTaskBase
{
    public override ushort Rank => 2;
    public override string Label => "checkLicenseStatus";

    public override void Run(string[] args)
    {
        Bootstrapper.Initialize();
        var licenseStatusCheckedWaiter = new AutoResetEvent(false);
        Hub.LicenseStatusChecked += (sender, e) => {
            Console.WriteLine(e.Result.IsLicenseValid ?
                Messages.LicenseIsValid :
                Messages.Describe(KeyState.CONNECTION_ERROR));
            licenseStatusCheckedWaiter.Set();
        };
        Console.WriteLine(Messages.PleaseWait);
        Hub.CheckLicenseStatus();
        licenseStatusCheckedWaiter.WaitOne();
    }
}
