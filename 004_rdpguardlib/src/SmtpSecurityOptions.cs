/*
 * Lazily created single instance mapping eight SMTP connection types to resource-table labels:
 * plain text, SSL/TLS, STARTTLS and implicit TLS, each with a Checked variant.
 * SmtpConnectionType.Unknown goes to the LabelMap base as its second argument, and SmtpSettings
 * uses the instance to show its security type.
 */
using System;
using System.Collections.Generic;

public class SmtpSecurityOptions : LabelMap<SmtpConnectionType>
{
  private static readonly Lazy<SmtpSecurityOptions> lazyInstance = new Lazy<SmtpSecurityOptions>(() => new SmtpSecurityOptions());

  public static SmtpSecurityOptions Instance
  {
    get
    {
      return lazyInstance.Value;
    }
  }

  private SmtpSecurityOptions()
    : base(new Dictionary<SmtpConnectionType, string>
    {
      { SmtpConnectionType.PlainText, ResourceStringTable.GetString(21052) },
      { SmtpConnectionType.PlainTextChecked, ResourceStringTable.GetString(21031) },
      { SmtpConnectionType.SSL_TLS, ResourceStringTable.GetString(21013) },
      { SmtpConnectionType.SSL_TLSChecked, ResourceStringTable.GetString(20993) },
      { SmtpConnectionType.StartTLS, ResourceStringTable.GetString(21005) },
      { SmtpConnectionType.StartTLSChecked, ResourceStringTable.GetString(21496) },
      { SmtpConnectionType.ImplicitTLS, ResourceStringTable.GetString(21483) },
      { SmtpConnectionType.ImplicitTLSChecked, ResourceStringTable.GetString(21440) }
    }, SmtpConnectionType.Unknown)
  {
  }
}
