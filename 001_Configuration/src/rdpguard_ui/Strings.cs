/*
 * Gives the UI its text by looking up keys in the rdpguard_ui.CyrillicMorda resources for
 * CultureHelper.CurrentCulture. Found text is passed through CultureHelper.Transliterate. A
 * missing key comes back as the base name joined to the key, so gaps show up in the UI instead of
 * failing. Each property getter repeats the lookup on every read. The two number formatters pick a
 * key from the number and then insert the same number into the text they get.
 */
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using Configuration;

namespace rdpguard_ui
{
    internal static class Strings
    {
        #region Private static fields

        /// <summary>
        /// Shared by all lookups. The base name is also reused to build the placeholder for a
        /// missing key.
        /// </summary>
        private static readonly ResourceManager Resources = new ResourceManager("rdpguard_ui.CyrillicMorda", typeof(Strings).Assembly);

        #endregion

        #region Helpers

        public static string Localize(string name)
        {
            string value = Resources.GetString(name, CultureHelper.CurrentCulture);
            // GetString returns null for an absent key, so "OK" with no entry shows
            // "rdpguard_ui.CyrillicMorda.OK".
            return value != null ? CultureHelper.Transliterate(value) : (Resources.BaseName + "." + name);
        }

        /// <summary>
        /// The key is the name with CultureHelper.NumberToWords(number) appended, so different
        /// numbers can select different resource entries.
        /// </summary>
        private static string LocalizeNumbered(string name, long number)
        {
            return Localize(name + CultureHelper.NumberToWords(number));
        }

        #endregion

        #region Public static methods

        public static string FormatString(string format, params object[] args)
        {
            // Formats with the current thread culture, which is not necessarily the culture used
            // for the lookup.
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        #endregion

        #region Public static properties

        public static string ResourceText01
        {
            // Because every getter calls Localize again, a culture change is picked up the next
            // time a property is read, with no cache to clear.
            get { return Localize(@"Bottom Right Message"); }
        }

        public static string ResourceText02
        {
            // Captions for the standard dialog buttons. Each one returns its key path if no
            // resource entry exists.
            get { return Localize(@"OK"); }
        }

        public static string ResourceText03
        {
            get { return Localize(@"Cancel"); }
        }

        public static string ResourceText04
        {
            get { return Localize(@"Abort"); }
        }

        public static string ResourceText05
        {
            get { return Localize(@"Retry"); }
        }

        public static string ResourceText06
        {
            get { return Localize(@"Ignore"); }
        }

        public static string ResourceText07
        {
            get { return Localize(@"Yes"); }
        }

        public static string ResourceText08
        {
            get { return Localize(@"No"); }
        }

        public static string ResourceText09
        {
            get { return Localize(@"Reset"); }
        }

        public static string ResourceText10
        {
            get { return Localize(@"Continue"); }
        }

        public static string ResourceText11
        {
            // Three states of DLL status, each looked up under its own key.
            get { return Localize(@"DLL Status: FAIL"); }
        }

        public static string ResourceText12
        {
            get { return Localize(@"DLL Status: OK"); }
        }

        public static string ResourceText13
        {
            get { return Localize(@"DLL Status: ?"); }
        }

        public static string ResourceText14
        {
            get { return Localize(@"Not Applicable"); }
        }

        public static string ResourceText15
        {
            // Notification titles and texts. Text and title keys are separate, so each can be
            // translated on its own.
            get { return Localize(@"Notify Protection Enabled"); }
        }

        public static string ResourceText16
        {
            get { return Localize(@"Notify Protection Disabled"); }
        }

        public static string ResourceText17
        {
            get { return Localize(@"Notify Blocking Suppressed Title"); }
        }

        public static string ResourceText18
        {
            get { return Localize(@"Notify Blocking Suppressed Text"); }
        }

        public static string ResourceText19
        {
            get { return Localize(@"Notify Blocking Suppressed Whitelist List Text"); }
        }

        public static string ResourceText20
        {
            get { return Localize(@"Notify SSH Blocked"); }
        }

        public static string ResourceText21
        {
            get { return Localize(@"Notify SSH Blocked Text"); }
        }

        public static string ResourceText22
        {
            get { return Localize(@"Notify Update Available Title"); }
        }

        public static string Dashboard_Protection_Enabled
        {
            // Protection status text for the dashboard, with separate keys for the enabled and
            // disabled states.
            get { return Localize(@"Dashboard Protection Enabled"); }
        }

        public static string Dashboard_Protection_Disabled
        {
            get { return Localize(@"Dashboard Protection Disabled"); }
        }

        public static string ResourceText23
        {
            // The count label and its tooltip are separate entries.
            get { return Localize(@"Network Proxy Count"); }
        }

        public static string ResourceText24
        {
            get { return Localize(@"Network Proxy Count Tooltip"); }
        }

        public static string ResourceText25
        {
            get { return Localize(@"Dashboard Toggle Blocking"); }
        }

        public static string ResourceText26
        {
            get { return Localize(@"Dashboard Toggle RDP Blocking"); }
        }

        public static string ResourceText27
        {
            get { return Localize(@"Dashboard Toggle SSH Blocking"); }
        }

        public static string ResourceText28
        {
            get { return Localize(@"Dashboard Toggle Port Scan Blocking"); }
        }

        public static string ResourceText29
        {
            get { return Localize(@"Dashboard Add IP Blacklist"); }
        }

        public static string ResourceText30
        {
            get { return Localize(@"Dashboard Add IP Whitelist"); }
        }

        public static string ResourceText31
        {
            get { return Localize(@"Dashboard Clear Blocked"); }
        }

        public static string ResourceText32
        {
            get { return Localize(@"Dashboard Clear IP Blacklist"); }
        }

        public static string ResourceText33
        {
            get { return Localize(@"Dashboard Clear IP Whitelist"); }
        }

        public static string ResourceText34
        {
            get { return Localize(@"Dashboard Toggle Firewall"); }
        }

        public static string ResourceText35
        {
            get { return Localize(@"Dashboard Add IP Address Entry"); }
        }

        public static string ResourceText36
        {
            get { return Localize(@"Dashboard Connect Network Proxy"); }
        }

        public static string ResourceText37
        {
            // One key per fixed duration offered in the connect menu.
            get { return Localize(@"Dashboard Connect Time Thirty Minutes"); }
        }

        public static string ResourceText38
        {
            get { return Localize(@"Dashboard Connect Time Sixty Minutes"); }
        }

        public static string ResourceText39
        {
            get { return Localize(@"Dashboard Connect Time Two Hours"); }
        }

        public static string ResourceText40
        {
            get { return Localize(@"Dashboard Connect Time Four Hours"); }
        }

        public static string ResourceText41
        {
            get { return Localize(@"Dashboard Connect Time Twelve Hours"); }
        }

        public static string ResourceText42
        {
            get { return Localize(@"Dashboard Connect Time Twenty Four Hours"); }
        }

        public static string ResourceText43
        {
            get { return Localize(@"Dashboard Connect Time Forty Eight Hours"); }
        }

        public static string ResourceText44
        {
            get { return Localize(@"Dashboard Connect IP Address"); }
        }

        public static string ResourceText45
        {
            // Errors for failed engine connection and engine timeout.
            get { return Localize(@"Log Engine Connection Error"); }
        }

        public static string ResourceText46
        {
            get { return Localize(@"Log Engine Timeout Error"); }
        }

        public static string FormatUIntResourceA(uint version)
        {
            // The version is used twice: it selects the key through LocalizeNumbered and fills {0}
            // in the text that comes back.
            return FormatString(LocalizeNumbered(@"UI Update Downloading", version), version);
        }

        public static string FormatUIntResourceB(uint version)
        {
            // Same pattern as FormatUIntResourceA, using the "UI Update Applying" keys.
            return FormatString(LocalizeNumbered(@"UI Update Applying", version), version);
        }

        public static string Dialog_About_Title
        {
            get { return Localize(@"Dialog About Title"); }
        }

        public static string ResourceText47
        {
            // Log-view messages, including notices that the blacklist or whitelist has changed.
            get { return Localize(@"Log Cannot Read Records"); }
        }

        public static string ResourceText48
        {
            get { return Localize(@"Log Read Service Log"); }
        }

        public static string ResourceText49
        {
            get { return Localize(@"Log IP Blacklist Changed"); }
        }

        public static string ResourceText50
        {
            get { return Localize(@"Log IP Whitelist Changed"); }
        }

        public static string ResourceText51
        {
            get { return Localize(@"Force CPU Usage"); }
        }

        public static string ResourceText52
        {
            get { return Localize(@"Notify Update Available Text"); }
        }

        public static string ResourceText53
        {
            get { return Localize(@"Notify Update Downloading Title"); }
        }

        public static string ResourceText54
        {
            // Keys for these entries match the property numbers, not a description.
            get { return Localize(@"Resource Text 54"); }
        }

        public static string ResourceText55
        {
            get { return Localize(@"Resource Text 55"); }
        }

        public static string Context_Unblock
        {
            // Context menu captions come in single and selected-items forms, each with its own
            // key.
            get { return Localize(@"Context Unblock"); }
        }

        public static string Context_UnblockSelected
        {
            get { return Localize(@"Context Unblock Selected"); }
        }

        public static string Context_UnblockAndWhitelist
        {
            get { return Localize(@"Context Unblock and Whitelist"); }
        }

        public static string Context_UnblockAndWhitelistSelected
        {
            get { return Localize(@"Context Unblock and Whitelist Selected"); }
        }

        public static string Context_AddToBlacklist
        {
            get { return Localize(@"Context Add to Blacklist"); }
        }

        public static string ResourceText56
        {
            get { return Localize(@"Context Add Selected to Blacklist"); }
        }

        public static string Context_CopyIPAddress
        {
            get { return Localize(@"Context Copy IP Address"); }
        }

        public static string Context_CopyIPAddresses
        {
            get { return Localize(@"Context Copy IP Addresses"); }
        }

        public static string ResourceText57
        {
            // Looked up under a numbered key, like ResourceText54 and ResourceText55.
            get { return Localize(@"Resource Text 57"); }
        }

        public static string ResourceText58
        {
            get { return Localize(@"Resource Text 58"); }
        }

        #endregion
    }
}
