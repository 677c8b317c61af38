/*
 * Reads lines from a source once a second and sorts each line into one event category. Poll gets
 * lines from csn and tries the parsers in a fixed order, raising through c the handler tied to the
 * first parser that matches. Each parser fills an Alert with an address in cni and, where found, a
 * user in h, by finding marker strings and cutting out the text after them. The marker strings
 * come from om.a, with two pairs kept in am and an by the constructor.
 */
using System;
using System.Threading;

internal partial class ReportScanner : ServiceMonitorBase
{
	protected override string Label
	{
		get
		{
			return om.a(20539);
		}
	}

	protected override string Description
	{
		get
		{
			return this.Label + om.a(20488) + csn.s_ + om.a(20501);
		}
	}

	/// <summary>
	/// am holds a pair tested together by TryParseStandard and an a pair tested by
	/// TryParseAlternateAddress; csn is built from config.bh and also feeds Description.
	/// </summary>
	internal ReportScanner(ju config)
		: base(config)
	{
		this.am = new string[2] { om.a(20507), om.a(20508) };
		this.an = new string[2] { om.a(20974), om.a(20943) };
		this.csn = new du(config.bh);
	}

	/// <summary>
	/// Endless loop with a one-second pause before each read.
	/// </summary>
	protected override void Poll()
	{
		while (true)
		{
			Thread.Sleep(1000);
			string[] array = csn.a();
			for (int index = 0; index < array.Length; index++)
			{
				string text = array[index];
				try
				{
					Alert entry;
					// Order decides the category: the first parser to return true wins and the
					// rest are skipped, so a line matching several is raised once. Variant5 is
					// tried before Variant4, and the looser parsers come last.
					if (this.TryParseWithMarker(text, om.a(20950), out entry))
					{
						this.c(csk, entry);
					}
					else if (this.TryParseWithMarker(text, om.a(20911), out entry))
					{
						this.c(csi, entry);
					}
					else if (this.TryParseWithMarker(text, om.a(20871), out entry))
					{
						this.c(this.aj, entry);
					}
					else if (this.TryParseWithMarker(text, om.a(20839), out entry))
					{
						this.c(csj, entry);
					}
					else if (this.TryParseStandardVariant1(text, out entry))
					{
						this.c(csm, entry);
					}
					else if (this.TryParseStandardVariant2(text, out entry))
					{
						this.c(csl, entry);
					}
					else if (this.TryParseStandardVariant3(text, out entry))
					{
						this.c(csj, entry);
					}
					else if (this.TryParseStandardVariant5(text, out entry))
					{
						this.c(csk, entry);
					}
					else if (this.TryParseStandardVariant4(text, out entry))
					{
						this.c(csi, entry);
					}
					else if (this.TryParseAlternateAddress(text, out entry))
					{
						this.c(this.ag, entry);
					}
					else if (this.TryParseAddressAndUser(text, out entry))
					{
						this.c(this.ak, entry);
					}
					else if (this.TryParseAddressOnly(text, out entry))
					{
						this.c(this.al, entry);
					}
					else if (this.TryParseUserAndAddress(text, out entry))
					{
						this.c(this.af, entry);
					}
				}
				catch (Exception ex)
				{
					// A throw from any parser is reported with the line text, and the loop
					// continues with the next line.
					my.j(string.Format(om.a(20856), this.Label, ex, text));
				}
			}
		}
	}

	/// <summary>
	/// Returns true whenever marker is present, even if the cut address comes out empty.
	/// </summary>
	private bool TryParseWithMarker(string line, string marker, out Alert entry)
	{
		entry = new Alert();
		if (!line.Contains(marker))
		{
			return false;
		}
		int start = line.IndexOf(marker) + marker.Length;
		int end = line.IndexOf(' ', start + 1);
		if (end == -1)
		{
			end = line.Length;
		}
		entry.cni = line.Substring(start, end - start).Trim('.').Trim(',')
			.Trim();
		// The user is everything after this second marker to the end of the line, with dots and
		// spaces trimmed from both ends.
		if (line.Contains(om.a(20821)))
		{
			int userStart = line.IndexOf(om.a(20821)) + om.a(20821).Length;
			entry.h = line.Substring(userStart).Trim('.').Trim();
		}
		return true;
	}

	/// <summary>
	/// Each variant adds a distinguishing substring on top of TryParseStandard; the check runs
	/// after parsing, so entry is filled even when the variant returns false, and the next parser
	/// replaces it.
	/// </summary>
	private bool TryParseStandardVariant1(string line, out Alert entry)
	{
		return this.TryParseStandard(line, out entry) && line.Contains(om.a(20829));
	}

	private bool TryParseStandardVariant2(string line, out Alert entry)
	{
		return this.TryParseStandard(line, out entry) && line.Contains(om.a(20783));
	}

	private bool TryParseStandardVariant3(string line, out Alert entry)
	{
		return this.TryParseStandard(line, out entry) && line.Contains(om.a(20794));
	}

	private bool TryParseStandardVariant4(string line, out Alert entry)
	{
		return this.TryParseStandard(line, out entry) && line.Contains(om.a(20798));
	}

	private bool TryParseStandardVariant5(string line, out Alert entry)
	{
		return this.TryParseStandard(line, out entry) && line.Contains(om.a(20737));
	}

	private bool TryParseStandard(string line, out Alert entry)
	{
		entry = new Alert();
		// Matches on either the single default marker or both strings of am.
		bool hasDefaultMarker = line.Contains(om.a(20740));
		bool hasMarkerPair = line.Contains(this.am[0]) && line.Contains(this.am[1]);
		if (!(hasMarkerPair | hasDefaultMarker))
		{
			return false;
		}
		// The address is the rest of the line after this marker, trimmed of dots and spaces.
		int addressStart = line.IndexOf(om.a(21223)) + om.a(21223).Length;
		entry.cni = line.Substring(addressStart).Trim('.').Trim();
		// When the am pair matched, the user follows am[0]; otherwise it follows the default
		// marker.
		string text = hasMarkerPair ? this.am[0] : om.a(20740);
		if (line.Contains(text))
		{
			int userStart = line.IndexOf(text) + text.Length;
			// There is no end-of-line fallback here: if no space follows, IndexOf gives -1,
			// Substring throws, and Poll's catch handles the line.
			int userEnd = line.IndexOf(' ', userStart + 1);
			entry.h = line.Substring(userStart, userEnd - userStart).Trim('.').Trim();
		}
		return true;
	}

	private bool TryParseAlternateAddress(string line, out Alert entry)
	{
		entry = new Alert();
		if (line.Contains(this.an[0]) && line.Contains(this.an[1]))
		{
			int start = line.IndexOf(this.an[0]) + this.an[0].Length;
			int end = line.IndexOf(' ', start + 1);
			if (end == -1)
			{
				end = line.Length;
			}
			entry.cni = line.Substring(start, end - start).Trim(',').Trim();
		}
		// Succeeds only when both an strings are present and the cut address is non-empty; the end
		// rule matches TryParseWithMarker.
		return !string.IsNullOrEmpty(entry.cni);
	}

	/// <summary>
	/// The presence test uses the user marker, while the address is found after a different marker;
	/// the address ends at the next space and the user at the next comma.
	/// </summary>
	private bool TryParseAddressAndUser(string line, out Alert entry)
	{
		entry = new Alert();
		if (!line.Contains(om.a(21246)))
		{
			return false;
		}
		int addressStart = line.IndexOf(om.a(21205)) + om.a(21205).Length;
		int addressEnd = line.IndexOf(' ', addressStart + 1);
		int userStart = line.IndexOf(om.a(21246)) + om.a(21246).Length;
		int userEnd = line.IndexOf(',', userStart + 1);
		entry.cni = line.Substring(addressStart, addressEnd - addressStart).Trim('.').Trim(',')
			.Trim();
		entry.h = line.Substring(userStart, userEnd - userStart).Trim(',')
			.Trim();
		return true;
	}

	/// <summary>
	/// Tests for one marker but cuts the address after another, ending at the next space.
	/// </summary>
	private bool TryParseAddressOnly(string line, out Alert entry)
	{
		entry = new Alert();
		if (!line.Contains(om.a(21152)))
		{
			return false;
		}
		int start = line.IndexOf(om.a(21132)) + om.a(21132).Length;
		int end = line.IndexOf(' ', start + 1);
		entry.cni = line.Substring(start, end - start).Trim('.').Trim(',')
			.Trim();
		return true;
	}

	private bool TryParseUserAndAddress(string line, out Alert entry)
	{
		entry = new Alert();
		if (!line.Contains(om.a(21151)))
		{
			return false;
		}
		int userStart = line.IndexOf(om.a(21151)) + om.a(21151).Length;
		int userEnd = line.IndexOf(' ', userStart + 1);
		// The user is cut at the next space and stripped of angle brackets, dots and commas; the
		// address is the rest of the line after its own marker.
		entry.h = line.Substring(userStart, userEnd - userStart).Trim('<', '>', '.', ',').Trim();
		int addressStart = line.IndexOf(om.a(21062)) + om.a(21062).Length;
		entry.cni = line.Substring(addressStart).Trim('.').Trim(',')
			.Trim();
		return true;
	}
}
