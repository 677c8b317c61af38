/*
 * Selects log files matching the pattern in the folder and accepts only values that are not valid
 * IP address text.
 */
using System.Net.Sockets;
// ReSharper disable StringLiteralTypo

internal sealed class ExclusionRule : LogFileFilter
{
	public ExclusionRule(string lib) : base(lib, "System.ServiceModel-[0-9]+-[0-9T]+.svclog"){}

	protected override bool IsAllowed(string value) => !IpAddressText.IsValid(value);

	public override string ToString() => base.Folder + " :: " + base.FilePattern;
}
