using System;
using System.IO;
using System.Linq;

// Example of library 004: saves settings through RuntimeSettings to its encrypted file, reads the
// file back, then parses each further argument as an IP range and prints its CIDR blocks.
// Usage: LibraryExample.exe <RDP listen address> [<range> ...]
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: LibraryExample.exe <RDP listen address> [range ...]");
            return 1;
        }

        var settings = RuntimeSettings.Create("<settings><ModeNode value=\"1\" /></settings>");
        settings.Primary = new RdpSettings { Enabled = true, GatewayAddress = args[0], AllowDesktopConnections = true };
        settings.SaveToFile();

        string file = Directory.GetFiles(settings.DirectoryPath, "*" + ResourceStringTable.GetString(28638)).Single();
        string saved = CipherDispatcher.Decrypt(File.ReadAllText(file), ResourceStringTable.GetString(28577), 4);
        Console.WriteLine("settings file: " + file);
        Console.WriteLine("decrypted file equals saved fields: " + (saved == settings.SerializeFields()));
        Console.WriteLine("RDP: " + settings.Primary.ToHumanReadableString());

        foreach (string text in args.Skip(1))
        {
            var range = IpRange.Parse(text);
            if (!range.IsValidRange)
            {
                Console.WriteLine(text + ": not a valid range");
                continue;
            }
            var start = IpAddressConverter.ToIpAddress(range.Start, range.IsIpv6);
            var end = range.HasEnd ? IpAddressConverter.ToIpAddress(range.End, range.IsIpv6) : start;
            Console.WriteLine("{0}: {1} - {2}, {3} addresses, blocks: {4}", text, start, end, range.Size,
                string.Join(" ", IpBlock.EnumerateRange(start, end).Select(block => block.ToString())));
        }
        return 0;
    }
}
