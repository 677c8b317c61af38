// Stand-in for 001's small hidden-value tables (help links, captions, fixed names): Constants,
// ResourceKeys, LinkBuilder, Lng, cw and FW (rdpguard_lib's address-list texts). The tables are not in the repository; each value is a
// placeholder made from its member name.
namespace Configuration
{
    internal static class Constants
    {
        public static string WTCH_NAME => "s" + nameof(WTCH_NAME);
    }

    internal static class ResourceKeys
    {
        public static string HelpUrl => "s" + nameof(HelpUrl);
        public static string ConnectionHelpUrl => "s" + nameof(ConnectionHelpUrl);

        internal static class Labels
        {
            public static string DatabaseUpdate => "s" + nameof(DatabaseUpdate);
            public static string OptionsHelpUrl => "s" + nameof(OptionsHelpUrl);
            public static string tv => "s" + nameof(tv);
        }

        internal static class DialogMode
        {
            public static string Block => "s" + nameof(Block);
        }

        internal static class Hints
        {
            public static string RulesPage => "s" + nameof(RulesPage);
            public static string ProtocolRule => "s" + nameof(ProtocolRule);
            public static string UsernameRule => "s" + nameof(UsernameRule);
            public static string CountryCodeRule => "s" + nameof(CountryCodeRule);
            public static string IPAddressRule => "s" + nameof(IPAddressRule);
        }
    }

    internal static class LinkBuilder
    {
        public static string Support => "s" + nameof(Support);
        public static string Page(string page) => "s" + nameof(Page) + page;
        public static string Account(object id) => "s" + nameof(Account) + id;
    }

    internal static class Lng
    {
        public static string PgCaptionSettingsWhitelist => "s" + nameof(PgCaptionSettingsWhitelist);
        public static string WndTitleWhitelist => "s" + nameof(WndTitleWhitelist);
    }

    internal static class cw
    {
        public static string pt => "s" + nameof(pt);
    }

    internal static class FW
    {
        public static string RangeSeparator => "s" + nameof(RangeSeparator);
        public static string RangeFirstPart => "s" + nameof(RangeFirstPart);
        public static string RangeSecondPart => "s" + nameof(RangeSecondPart);
        public static string InvalidIPMessage => "s" + nameof(InvalidIPMessage);
        public static string InvalidRangeFormat => "s" + nameof(InvalidRangeFormat);
        public static string XmlEntryErrorFormat => "s" + nameof(XmlEntryErrorFormat);
        public static string JsonEntryProperty => "s" + nameof(JsonEntryProperty);
    }
}
