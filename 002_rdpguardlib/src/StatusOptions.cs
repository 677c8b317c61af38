/*
 * Holds one shared, read-only map from Category2 values to their description text, built on first
 * use.
 */
using System;
using System.Collections.Generic;

internal sealed class StatusOptions : StrictLookup<Category2>
{
	/// <summary>
	/// Lazy with its default mode runs the constructor only once, even when several threads read
	/// Instance together.
	/// </summary>
	private static readonly Lazy<StatusOptions> lazy = new Lazy<StatusOptions>(() => new StatusOptions());
	internal static StatusOptions Instance => StatusOptions.lazy.Value;

	/// <summary>
	/// Value0 and Value1 map to the same text. Category2.Unknown and null go to the base
	/// constructor as its last two arguments.
	/// </summary>
	private StatusOptions() : base(new Dictionary<Category2, string>
	{
		{Category2.Value0, "AWVS x.123456x, authentication failures"},
		{Category2.Value1, "AWVS x.123456x, authentication failures"},
		{Category2.Value2, "Nmap RDP NTLM Info enumeration"},
		{Category2.Value3, "Abusive query string detected"},
		{Category2.Value4, "Unexpected authentication request detected"},
		{
			Category2.Value5,
			"Unexpected RDP Exploit Attempt (Authentication bypass). "
			+ "Discovered input query string indicates that the RDP sent the credential via query string and not via socket communications"
		}
	}, Category2.Unknown, null){}
}
