/*
 * Turns a Payload's error code into a localized, parameter-formatted message, and builds a status
 * line for an AutomationTask from that message. GetMessage maps each listed code to a decoded text
 * key, localizes it and fills in the payload's errorParams. Codes not in the table fall back to
 * the payload's own message text unchanged. GetStatusMessage calls GetMessage only when the task
 * carries a Context payload.
 */
using rdpguard_ui;

namespace Configuration
{
  static class ErrorText
  {
    /// <summary>
    /// A null payload yields an empty string rather than null, so callers can concatenate the
    /// result directly.
    /// </summary>
    public static string GetMessage(Payload x)
    {
      if(x == null) return string.Empty;

      // Null here means "code not in the table", which the check after the switch uses to choose
      // the fallback.
      string error = null;
      switch(x.errorCode)
      {
      case EventCode.EventCode01 : error = StringDecoder.Decode(17324); break;
      case EventCode.EventCode02 : error = StringDecoder.Decode(17227); break;
      case EventCode.EventCode03 : error = StringDecoder.Decode(17244); break;
      case EventCode.EventCode04 : error = StringDecoder.Decode(17277); break;
      case EventCode.EventCode05 : error = StringDecoder.Decode(17171); break;
      case EventCode.EventCode06 : error = StringDecoder.Decode(17212); break;
      case EventCode.EventCode07 : error = StringDecoder.Decode(17093); break;
      case EventCode.EventCode08 : error = StringDecoder.Decode(31885); break;
      case EventCode.EventCode09 : error = StringDecoder.Decode(31810); break;
      case EventCode.EventCode10 : error = StringDecoder.Decode(31852); break;
      case EventCode.EventCode11 : error = StringDecoder.Decode(31753); break;
      case EventCode.EventCode12 : error = StringDecoder.Decode(31785); break;
      case EventCode.EventCode13 : error = StringDecoder.Decode(31693); break;
      case EventCode.EventCode14 : error = StringDecoder.Decode(31715); break;
      case EventCode.EventCode15 : error = StringDecoder.Decode(31616); break;
      case EventCode.EventCode16 : error = StringDecoder.Decode(31660); break;
      case EventCode.EventCode17 : error = StringDecoder.Decode(31669); break;
      case EventCode.EventCode18 : error = StringDecoder.Decode(31570); break;
      case EventCode.EventCode19 : error = StringDecoder.Decode(31589); break;
      case EventCode.EventCode20 : error = StringDecoder.Decode(31518); break;
      case EventCode.EventCode21 : error = StringDecoder.Decode(31545); break;
      case EventCode.EventCode22 : error = StringDecoder.Decode(31340); break;
      case EventCode.EventCode23 : error = StringDecoder.Decode(31345); break;
      case EventCode.EventCode24 : error = StringDecoder.Decode(31260); break;
      case EventCode.EventCode25 : error = StringDecoder.Decode(31288); break;
      case EventCode.EventCode26 : error = StringDecoder.Decode(31197); break;
      case EventCode.EventCode27 : error = StringDecoder.Decode(31207); break;
      case EventCode.EventCode28 : error = StringDecoder.Decode(31107); break;
      case EventCode.EventCode29 : error = StringDecoder.Decode(31136); break;
      case EventCode.EventCode30 : error = StringDecoder.Decode(31052); break;
      }

      // Only mapped codes are localized and formatted; the fallback returns x.message as is, with
      // no localization, and it may itself be null.
      if(error != null)
        return Strings.FormatString(Strings.Localize(error),x.errorParams);
      else
        return x.message;
    }

    /// <summary>
    /// settings is dereferenced without a check, so a null task throws NullReferenceException.
    /// </summary>
    public static string GetStatusMessage(AutomationTask settings)
    {
      // When the test run reported an error the status is a localized prefix, a separator and
      // the error text.
      if(settings.Context != null)
        return Strings.Localize(StringDecoder.Decode(31079)) + StringDecoder.Decode(30986) + GetMessage(settings.Context);

      // Without a Context the result is a single localized text with no separator or error part.
      return Strings.Localize(StringDecoder.Decode(30984));
    }
  }
}
