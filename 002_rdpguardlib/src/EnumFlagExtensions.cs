using System;

public static class EnumFlagExtensions
{
    /// <summary>
    /// Flags are appended in a fixed order, not in order of their values; trailing commas and
    /// spaces are trimmed, so no flags set gives an empty string.
    /// </summary>
    public static string ToFlagsString(this AccessFlags flags)
    {
      string str = string.Empty;
      int num1;
      if (!flags.HasFlag((Enum) AccessFlags.a))
        num1 = 1;
      else
        num1 = 0;
      if (num1 == 0)
        str += StringTable.bj(8340);
      int num2;
      if (!flags.HasFlag((Enum) AccessFlags.b))
        num2 = 1;
      else
        num2 = 0;
      if (num2 == 0)
        str += StringTable.bj(8356);
      int num3;
      if (!flags.HasFlag((Enum) AccessFlags.c))
        num3 = 1;
      else
        num3 = 0;
      if (num3 == 0)
        str += StringTable.bj(8427);
      int num4;
      if (!flags.HasFlag((Enum) AccessFlags.d))
        num4 = 1;
      else
        num4 = 0;
      if (num4 == 0)
        str += StringTable.bj(8477);
      int num5;
      if (!flags.HasFlag((Enum) AccessFlags.g))
        num5 = 1;
      else
        num5 = 0;
      if (num5 == 0)
        str += StringTable.bj(8522);
      int num6;
      if (!flags.HasFlag((Enum) AccessFlags.h))
        num6 = 1;
      else
        num6 = 0;
      if (num6 == 0)
        str += StringTable.bj(8574);
      int num7;
      if (!flags.HasFlag((Enum) AccessFlags.e))
        num7 = 1;
      else
        num7 = 0;
      if (num7 == 0)
        str += StringTable.bj(8663);
      return str.TrimEnd(',', ' ');
    }
}
