/*
 * Single instance, built lazily on first access, that maps each of seven POP3 connection types to
 * a label read from the resource string table. PopConnectionType.Unknown goes to the LabelMap base
 * as its second argument, and Pop3Settings uses the instance to show its security type.
 */
using System;
using System.Collections.Generic;

public class Pop3SecurityOptions : LabelMap<PopConnectionType>
{
  /// <summary>
  /// Lazy&lt;T&gt; in its default mode runs the factory once even under concurrent first access.
  /// </summary>
  private static readonly Lazy<Pop3SecurityOptions> lazyInstance = new Lazy<Pop3SecurityOptions>(() => new Pop3SecurityOptions());

  public static Pop3SecurityOptions Instance
  {
    get
    {
      return lazyInstance.Value;
    }
  }

  private Pop3SecurityOptions()
    : base(new Dictionary<PopConnectionType, string>
    {
      { PopConnectionType.PlainText, ResourceStringTable.GetString(20947) },
      { PopConnectionType.PlainTextChecked, ResourceStringTable.GetString(20958) },
      { PopConnectionType.SSL_TLS, ResourceStringTable.GetString(20940) },
      { PopConnectionType.SSL_TLSChecked, ResourceStringTable.GetString(20920) },
      { PopConnectionType.StartTLS, ResourceStringTable.GetString(20900) },
      { PopConnectionType.StartTLSChecked, ResourceStringTable.GetString(20887) },
      { PopConnectionType.AutoDetect, ResourceStringTable.GetString(20876) }
    }, PopConnectionType.Unknown)
  {
  }
}
