/*
 * Holds an enabled flag and a list of 16-bit units, compares sets by value, and converts them to
 * and from Base64-encoded UTF-8 XML. Deserialize falls back to defaults instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;




internal sealed class CodeUnitSet
{
    static private readonly string GENERAL = "general";
    static private readonly string ENABLED = "enabled";
    static private readonly string BLACK_LIST = "blackls";

  public bool Enabled { get; set; } = true;

  /// <summary>
  /// Unit order is not part of the value, but repeats are. For example, {3,1} equals {1,3}, but
  /// {1,1} does not equal {1}.
  /// </summary>
  public UInt16[] Units = new UInt16[]{};




  public override bool Equals(object _obj)
  {
     if (_obj == null)
        return false;

     if (ReferenceEquals(this, _obj))
        return true;

     if (_obj.GetType() != GetType())
        return false;

     return EqualsCore((CodeUnitSet) _obj);
  }



  public bool EqualsSet(CodeUnitSet _set)
  {
     if (ReferenceEquals(_set, null))
        return false;

     if (ReferenceEquals(this, _set))
        return true;

     return EqualsCore(_set);
  }



  private bool EqualsCore(CodeUnitSet _set)
  {
     // Sorting both arrays before comparing them element by element makes this a multiset
     // comparison that ignores order.
     return (Enabled == _set.Enabled) && (Units.OrderBy(a => a).SequenceEqual(_set.Units.OrderBy(a => a)));
  }



  public override int GetHashCode()
  {
     unchecked
     {
        int hash = (-2128831035 * 16777619) ^ Enabled.GetHashCode();
        // The sum of the units does not depend on their order, so sets that EqualsCore treats as
        // equal always get the same hash.
        hash = hash * 16777619 ^ ((Units != null) ? Units.Sum(a => a): 0);
        return hash;
     }
  }



  public static bool operator==(CodeUnitSet _set1, CodeUnitSet _set2)
  {
     // Two null operands are equal, and a null operand never equals a non-null one.
     return (!ReferenceEquals(_set1, null)) ? _set1.EqualsSet(_set2) : ReferenceEquals(_set2, null);
  }



  public static bool operator!=(CodeUnitSet _set1, CodeUnitSet _set2)
  {
     return !(_set1 == _set2);
  }

  public string SerializeToBase64()
  {
     StringBuilder _xml = new StringBuilder();

     _xml.Append("<" + GENERAL + ">");
     // A bool formats as "True" or "False", which Boolean.Parse in Deserialize reads back.
     _xml.AppendFormat("<{0}>{1}</{0}>", ENABLED, Enabled);
     // An empty unit list writes no blackls element. Deserialize then keeps its default empty
     // array.
     if (Units.Length != 0)
     {
        _xml.AppendFormat("<{0}>{1}</{0}>", BLACK_LIST, UShortCodec.Join(Units));
     }
     _xml.Append("</" + GENERAL + ">");

     return Convert.ToBase64String(new UTF8Encoding().GetBytes(_xml.ToString()));
  }

  public static CodeUnitSet Deserialize(string _xml)
  {
     CodeUnitSet _set = new CodeUnitSet();
     // A null or empty input gives an enabled set with no units.
     if (string.IsNullOrEmpty(_xml))
        return _set;
     try
     {
        XmlElement _el = SafeXmlDocument.Parse(new UTF8Encoding().GetString(Convert.FromBase64String(_xml))).DocumentElement;
        _set.Enabled = Boolean.Parse(_el[ENABLED].InnerText);
        if (_el[BLACK_LIST] != null)
        {
           _set.Units = UShortCodec.Parse(_el[BLACK_LIST].InnerText, null);
        }
     }
     catch (Exception e)
     {
        // Any decode, XML or parse failure is logged and swallowed. Fields assigned before the
        // failure keep their parsed values, and the rest keep their defaults.
        ConsoleLineWriter.WriteLine(string.Format("Configuration syntax error in '{0}':\n{1}", _xml, e));
     }
     return _set;
  }
}
