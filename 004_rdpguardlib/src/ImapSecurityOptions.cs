/*
 * Single instance, built lazily on first access, that maps each of seven IMAP connection types to
 * a label read from the resource string table. ImapConnectionType.Unknown goes to the LabelMap
 * base as its second argument, and ImapSettings uses the instance to show its security type.
 */
using System;
using System.Collections.Generic;

public class ImapSecurityOptions : LabelMap<ImapConnectionType>
{
  /// <summary>
  /// Lazy&lt;T&gt; in its default mode runs the factory once even under concurrent first access.
  /// </summary>
  private static readonly Lazy<ImapSecurityOptions> lazyInstance = new Lazy<ImapSecurityOptions>(() => new ImapSecurityOptions());

  public static ImapSecurityOptions Instance
  {
    get
    {
      return lazyInstance.Value;
    }
  }

  private ImapSecurityOptions()
    : base(new Dictionary<ImapConnectionType, string>
    {
      { ImapConnectionType.PlainText, ResourceStringTable.GetString(24336) },
      { ImapConnectionType.PlainTextChecked, ResourceStringTable.GetString(24347) },
      { ImapConnectionType.SSL_TLS, ResourceStringTable.GetString(24329) },
      { ImapConnectionType.SSL_TLSChecked, ResourceStringTable.GetString(20725) },
      { ImapConnectionType.StartTLS, ResourceStringTable.GetString(20705) },
      { ImapConnectionType.StartTLSChecked, ResourceStringTable.GetString(20692) },
      { ImapConnectionType.AutoDetect, ResourceStringTable.GetString(20681) }
    }, ImapConnectionType.Unknown)
  {
  }
}
