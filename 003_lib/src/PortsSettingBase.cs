using System;
using System.Collections.Generic;
using System.Linq;

using rdpguard.lib;

/// <summary>
/// Shared base for settings that hold a PortSet: formats it for display, parses user text back, and
/// enforces which modes a subclass accepts.
/// </summary>
internal abstract class PortsSettingBase : GuardSettingBase
{
	protected abstract PortSet GetPorts(GuardSettings settings);
	protected abstract void SetPorts(GuardSettings settings, PortSet ports);
	protected virtual bool AllowsSelectedPorts
	{
		get
		{
			return true;
		}
	}
	protected virtual bool AllowsExceptSelectedPorts
	{
		get
		{
			return true;
		}
	}
	protected virtual PortsMode DefaultPortsMode
	{
		get
		{
			return PortsMode.SelectedOnly;
		}
	}
	/// <summary>
	/// The help lists only the modes this subclass allows, and the default mode is shown under a
	/// different label.
	/// </summary>
	protected override HelpOption[] Options
	{
		get
		{
			Dictionary<string, string> choices = new Dictionary<string, string>{
			{
				ResourceStrings.Lookup(18779),
				ResourceStrings.Lookup(18760)
			} };
			if (this.AllowsSelectedPorts)
			{
				choices.Add((this.DefaultPortsMode == PortsMode.SelectedOnly) ? ResourceStrings.Lookup(18845) : ResourceStrings.Lookup(18754), ResourceStrings.Lookup(18909));
			}
			if (this.AllowsExceptSelectedPorts)
			{
				choices.Add((this.DefaultPortsMode == PortsMode.AllExceptSelected) ? ResourceStrings.Lookup(18845) : ResourceStrings.Lookup(19061), ResourceStrings.Lookup(21059));
			}
			return new HelpOption[]
			{
				new HelpOption(ResourceStrings.Lookup(21157), ResourceStrings.Lookup(21155))
				{
					Choices = choices
				}
			};
		}
	}
	protected override string GetValue(GuardSettings settings)
	{
		return PortsSettingBase.FormatPorts(this.GetPorts(settings));
	}
	protected override void SetValue(GuardSettings settings, string value)
	{
		this.SetPorts(settings, this.ParsePorts(value));
	}
	/// <summary>
	/// A null set is shown as the default PortSet; AllPorts prints a fixed word with no port
	/// numbers.
	/// </summary>
	private static string FormatPorts(PortSet ports)
	{
		PortSet source = ports;
		if (ports == null)
		{
			source = new PortSet();
		}
		PortSet portSet = source;
		if (portSet.Mode == PortsMode.AllPorts)
		{
			return ResourceStrings.Lookup(21127);
		}
		ushort[] values = portSet.Ports;
		if (values == null)
		{
			values = new ushort[0];
		}
		string text = UShortCodec.Join(values);
		if (PortsMode.AllExceptSelected == portSet.Mode)
		{
			return ResourceStrings.Lookup(21244) + text;
		}
		return ResourceStrings.Lookup(21236) + text;
	}
	/// <summary>
	/// Null input is treated as empty text, which fails the "no ports" check further down.
	/// </summary>
	private PortSet ParsePorts(string value)
	{
		string input = value;
		if (value == null)
		{
			input = string.Empty;
		}
		string text = input.Trim();
		// The all-ports keywords return at once, with an empty port array and no mode check.
		if (ResourceStrings.Lookup(22043) == text || StringExtensions.EqualsIgnoreCase(text, ResourceStrings.Lookup(22141)))
		{
			return new PortSet
			{
				Mode = PortsMode.AllPorts,
				Ports = new ushort[0]
			};
		}
		// Text without a recognized prefix keeps the subclass default mode; when several prefixes
		// match, the last check wins.
		PortsMode portsMode = this.DefaultPortsMode;
		string portsText = text;
		if (StringExtensions.StartsWithIgnoreCase(text, ResourceStrings.Lookup(22137)))
		{
			portsMode = PortsMode.SelectedOnly;
			portsText = text.Substring(ResourceStrings.Lookup(22137).Length);
		}
		if (StringExtensions.StartsWithIgnoreCase(text, ResourceStrings.Lookup(22121)))
		{
			portsMode = PortsMode.SelectedOnly;
			portsText = text.Substring(ResourceStrings.Lookup(22121).Length);
		}
		if (StringExtensions.StartsWithIgnoreCase(text, ResourceStrings.Lookup(22216)))
		{
			portsMode = PortsMode.AllExceptSelected;
			portsText = text.Substring(ResourceStrings.Lookup(22216).Length);
		}
		if (StringExtensions.StartsWithIgnoreCase(text, ResourceStrings.Lookup(22324)))
		{
			portsMode = PortsMode.AllExceptSelected;
			portsText = text.Substring(ResourceStrings.Lookup(22324).Length);
		}
		// Rejects a mode the subclass disallows, whether it came from a prefix or from the
		// default.
		if (PortsMode.SelectedOnly == portsMode)
		{
			if (!this.AllowsSelectedPorts)
			{
				throw new Exception(ResourceStrings.Lookup(22284));
			}
		}
		if (PortsMode.AllExceptSelected == portsMode)
		{
			if (!this.AllowsExceptSelectedPorts)
			{
				throw new Exception(ResourceStrings.Lookup(22358));
			}
		}
		// At least one port must parse, otherwise the input is refused with an error.
		ushort[] ports = UShortCodec.Parse(portsText, null);
		if (ports.Any<ushort>())
		{
		}
		else
		{
			throw new Exception(ResourceStrings.Lookup(22425));
		}
		return new PortSet
		{
			Mode = portsMode,
			Ports = ports
		};
	}
}
