/*
 * Models one config option: a mode code, an automatic-logging flag with a label, and an optional
 * ipset policy. It writes the option to a small XML fragment and reads it back. RemoveTokens
 * separately masks given strings in log text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;
using System.Security.AccessControl;




internal sealed class ConfigOption
{
   /// <summary>
   /// Maps mode codes 0 to 3 to their XML attribute words. Lookups that find nothing return -1 for
   /// a missing word or an empty string for a missing code.
   /// </summary>
   static readonly StringValueMap<int> VCvt = new StringValueMap<int>(new Dictionary<int, string>
   {
      { 0, "off"},
      { 1, "on"},
      { 2, "ts"},
      { 3, "tsb"},
   }, -1, string.Empty) { CaseInsensitive = false };

   public bool IsRequired;
   public string Label;
   public int Status;

   static public ConfigOption Create(string _name)
   {
      return new ConfigOption
      {
         Kind = string.IsNullOrEmpty(_name) ? 2 : 1,
         IsRequired = !string.IsNullOrEmpty(_name)
      };
   }

   static public string RemoveTokens(string _log, params string[] _networks)
   {
      if (_log == null) return null;
      // Longer tokens are replaced first, so a short token that is part of a longer one cannot
      // break up the longer match.
      foreach (string _network in _networks.Where(s => !string.IsNullOrEmpty(s)).OrderByDescending(s => s.Length))
      {
         if (_network.Length <= 32766)
         {
            // Replaces the percent-escaped form of the token as well, but only for tokens of at
            // most 32766 characters. The raw form is always replaced.
            _log = _log.Replace(Uri.EscapeDataString(_network), "<network>");
         }
         _log = _log.Replace(_network, "<network>");
      }
      return _log;
   }

   public string ToXmlString()
   {
      string _mode = VCvt[Kind];
      // A Kind outside 0 to 3 has no attribute word and is rejected instead of being written.
      if (string.IsNullOrEmpty(_mode)) throw new ErrorException(OrdinalSlot.Slot5);
      string _ipset = null;
      switch (Status)
      {
         case 1:
            _ipset = "keep";
            break;
         case 2:
            _ipset = "reject";
            break;
      }
      // Only Status 1 or 2 emits an ipset element. Any other value writes nothing, and FromXml
      // reads that back as 0.
      string _ipwhiteset = (_ipset == null) ? string.Empty : "<ipset>" + _ipset + "</ipset>";
      // Label is escaped because it is free text. The other inserted values come from fixed
      // strings.
      return  "<config enabled=\"" + _mode + "\">" +
               "<log auto=\"" + (IsRequired ? "on" : "off") + "\">" + System.Security.SecurityElement.Escape(Label) + "</log>" +
               _ipwhiteset +
               "</config>";
   }

   static public ConfigOption FromXml(XmlElement _el)
   {
      if (_el == null) return null;
      string _mode = _el.GetAttribute("enabled"), _auto;

      int _eo = VCvt[_mode];
      // An unknown value, or a missing enabled attribute, has no code in VCvt and is rejected.
      if (_eo == -1)
         throw new ErrorException(OrdinalSlot.Slot5);
      ConfigOption _config = new ConfigOption
      {
         Kind = _eo, IsRequired = _el["log"]?.GetAttribute("auto") == "on",
         Label = _el["log"]?.InnerText ?? string.Empty
      };
      _auto = _el["ipset"]?.InnerText;
      _config.Status = (_auto == "keep") ? 1 : ((_auto == "reject") ? 2 : 0);

      return _config;
   }

   public int Kind = 2;
   public ConfigOption() { }
}
