using System;
using System.Threading;

/// <summary>
/// Polls the log source once a second and checks each new line against a fixed list of patterns.
/// The first pattern that matches decides which event is raised, so a line raises at most one
/// event.
/// </summary>
internal class TypeSignatureReader : ParserBase
{
	protected override string Kind
	{
		get
		{
			return qg.a(10593);
		}
	}

	protected override string FullKind
	{
		get
		{
			return string.Concat(Kind, qg.a(10636), dip.x_, qg.a(10627));
		}
	}

	internal TypeSignatureReader(ParserContext context)
		: base(context)
	{
		this.ReturnKeywords = new string[]
		{
			qg.a(10625),
			qg.a(10680)
		};
		this.FieldKeywords = new string[]
		{
			qg.a(10666),
			qg.a(10701)
		};
		dip = new SourceReader(context.w[0]);
	}

	protected override void Run()
	{
		while (true)
		{
			// The sleep comes before the read, so the first batch is read one second after Run
			// starts. The loop never exits.
			Thread.Sleep(1000);
			string[] lines = dip.a();
			for (int index = 0; index < lines.Length; index++)
			{
				string line = lines[index];
				try
				{
					ParsedDeclaration result;
					// The order of these tests matters: a line that fits several patterns raises
					// only the earliest one. Some events are raised from more than one branch.
					if (this.TryParseAfter(line, qg.a(10690), out result))
					{
						this.c(dil, result);
					}
					else if (this.TryParseAfter(line, qg.a(10733), out result))
					{
						this.c(dij, result);
					}
					else if (this.TryParseAfter(line, qg.a(11797), out result))
					{
						this.c(this.ap, result);
					}
					else if (this.TryParseAfter(line, qg.a(11829), out result))
					{
						this.c(dik, result);
					}
					else if (this.TryParseFirstVariant(line, out result))
					{
						this.c(this.l, result);
					}
					else if (this.TryParseSecondVariant(line, out result))
					{
						this.c(dim, result);
					}
					else if (this.TryParseThirdVariant(line, out result))
					{
						this.c(dik, result);
					}
					else if (this.TryParseFifthVariant(line, out result))
					{
						this.c(dil, result);
					}
					else if (this.TryParseFourthVariant(line, out result))
					{
						this.c(dij, result);
					}
					else if (this.TryParseFieldPair(line, out result))
					{
						this.c(din, result);
					}
					else if (this.TryParseWithComma(line, out result))
					{
						this.c(this.aq, result);
					}
					else if (this.TryParseSingleValue(line, out result))
					{
						this.c(this.ar, result);
					}
					else if (this.TryParseValueAfterLabel(line, out result))
					{
						this.c(dio, result);
					}
				}
				catch (Exception ex)
				{
					// A failure on one line is logged with the kind, the exception and the line.
					// Polling then goes on with the next line.
					oj.j(string.Format(qg.a(11868), Kind, ex, line));
				}
			}
		}
	}

	private bool TryParseAfter(string line, string marker, out ParsedDeclaration result)
	{
		// The result is assigned before any early return, so the out value is always set.
		result = new ParsedDeclaration();

		if (!line.Contains(marker))
		{
			return false;
		}

		// The space search starts one past the marker's end, so a space directly after the marker
		// stays in the value and Trim removes it. For example, if the marker ends at 10 and the
		// next space is at 22, the value is the 12 characters from 10 to 21.
		int num = line.IndexOf(marker) + marker.Length;
		int num_ = line.IndexOf(' ', num + 1);

		// With no later space, the value runs to the end of the line.
		if (-1 == num_)
		{
			num_ = line.Length;
		}

		result.cyi = NameCleaner.i(line.Substring(num, num_ - num).Trim('.').Trim(',').Trim());

		// The second value is optional. If its marker is absent, h keeps its default.
		if (line.Contains(qg.a(11843)))
		{
			int num2 = line.IndexOf(qg.a(11843)) + qg.a(11843).Length;
			result.h = line.Substring(num2).Trim('.').Trim();
		}

		return true;
	}

	private bool TryParseFirstVariant(string line, out ParsedDeclaration result)
	{
		// The variants share header parsing and differ only in their extra marker.
		return this.TryParseHeader(line, out result) && line.Contains(qg.a(11899));
	}

	private bool TryParseSecondVariant(string line, out ParsedDeclaration result)
	{
		return this.TryParseHeader(line, out result) && line.Contains(qg.a(11885));
	}

	private bool TryParseThirdVariant(string line, out ParsedDeclaration result)
	{
		return this.TryParseHeader(line, out result) && line.Contains(qg.a(11934));
	}

	private bool TryParseFourthVariant(string line, out ParsedDeclaration result)
	{
		return this.TryParseHeader(line, out result) && line.Contains(qg.a(11930));
	}

	private bool TryParseFifthVariant(string line, out ParsedDeclaration result)
	{
		return this.TryParseHeader(line, out result) && line.Contains(qg.a(11927));
	}

	private bool TryParseHeader(string line, out ParsedDeclaration result)
	{
		result = new ParsedDeclaration();
		bool flag = line.Contains(qg.a(11920));
		// A header matches on either one marker or both return keywords together.
		bool flag2 = line.Contains(this.ReturnKeywords[0]) && line.Contains(this.ReturnKeywords[1]);

		if (flag || flag2)
		{
			int num = line.IndexOf(qg.a(11957)) + qg.a(11957).Length;
			result.cyi = NameCleaner.i(line.Substring(num).Trim('.').Trim());

			// When both forms are present, the second value is read after the first return
			// keyword.
			string text = flag2 ? this.ReturnKeywords[0] : qg.a(11920);

			if (line.Contains(text))
			{
				int num2 = line.IndexOf(text) + text.Length;
				int num3 = line.IndexOf(' ', num2 + 1);
				result.h = line.Substring(num2, num3 - num2).Trim('.').Trim();
			}

			return true;
		}

		return false;
	}

	private bool TryParseFieldPair(string line, out ParsedDeclaration result)
	{
		result = new ParsedDeclaration();

		if (line.Contains(this.FieldKeywords[0]) && line.Contains(this.FieldKeywords[1]))
		{
			int num = line.IndexOf(this.FieldKeywords[0]) + this.FieldKeywords[0].Length;
			int num2 = line.IndexOf(' ', num + 1);
			if (-1 == num2)
			{
				num2 = line.Length;
			}
			result.cyi = NameCleaner.i(line.Substring(num, num2 - num).Trim(',').Trim());
		}

		return result.cyi.do_;
	}

	private bool TryParseWithComma(string line, out ParsedDeclaration result)
	{
		result = new ParsedDeclaration();

		if (!line.Contains(qg.a(11994)))
		{
			return false;
		}

		int num = line.IndexOf(qg.a(11971)) + qg.a(11971).Length;
		int num2 = line.IndexOf(' ', num + 1);
		result.cyi = NameCleaner.i(line.Substring(num, num2 - num).Trim('.').Trim(',').Trim());
		int num3 = line.IndexOf(qg.a(11994)) + qg.a(11994).Length;
		int num4 = line.IndexOf(',', num3 + 1);
		result.h = line.Substring(num3, num4 - num3).Trim(',').Trim();
		return true;
	}

	private bool TryParseSingleValue(string line, out ParsedDeclaration result)
	{
		result = new ParsedDeclaration();

		if (!line.Contains(qg.a(12020)))
		{
			return false;
		}

		int num = line.IndexOf(qg.a(12040)) + qg.a(12040).Length;
		int num2 = line.IndexOf(' ', num + 1);
		result.cyi = NameCleaner.i(line.Substring(num, num2 - num).Trim('.').Trim(',').Trim());
		return true;
	}

	private bool TryParseValueAfterLabel(string line, out ParsedDeclaration result)
	{
		result = new ParsedDeclaration();

		if (!line.Contains(qg.a(12093)))
		{
			return false;
		}

		int num = line.IndexOf(qg.a(12093)) + qg.a(12093).Length;
		int num2 = line.IndexOf(' ', num + 1);
		// Angle brackets around the value are stripped along with trailing punctuation.
		result.h = line.Substring(num, num2 - num).Trim('<', '>', '.', ',').Trim();
		int num3 = line.IndexOf(qg.a(12114)) + qg.a(12114).Length;
		result.cyi = NameCleaner.i(line.Substring(num3).Trim('.').Trim(',').Trim());
		return true;
	}
}
