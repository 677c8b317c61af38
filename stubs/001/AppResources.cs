// Stand-in for 001's hidden link/label table AppResources (help pages, web links). The table is not
// in the repository; each value is a placeholder made from its member name.
namespace Configuration
{
    internal static class AppResources
    {
        public static string sw => "s" + nameof(sw);
        public static string sx => "s" + nameof(sx);
        public static string sy => "s" + nameof(sy);
        public static string sv(object address) => "s" + nameof(sv) + address;
        public static string TextEntryHelpUrl => "s" + nameof(TextEntryHelpUrl);
        public static string DetailsUrl => "s" + nameof(DetailsUrl);

        internal static class HelpPages
        {
            public static string NewChannel => "s" + nameof(NewChannel);
            public static string EditChannel => "s" + nameof(EditChannel);
        }

        internal static class Labels
        {
            public static string tg => "s" + nameof(tg);
            public static string th => "s" + nameof(th);
            public static string ti => "s" + nameof(ti);
            public static string tj => "s" + nameof(tj);
            public static string kr => "s" + nameof(kr);
            public static string kt => "s" + nameof(kt);
            public static string kv => "s" + nameof(kv);
            public static string ServiceSettingsPage => "s" + nameof(ServiceSettingsPage);
            public static string ConfigurationPage => "s" + nameof(ConfigurationPage);
            public static string TargetKindPage => "s" + nameof(TargetKindPage);
            public static string ProtocolPage => "s" + nameof(ProtocolPage);
            public static string ActionPage => "s" + nameof(ActionPage);
            public static string OptionsHelpUrl => "s" + nameof(OptionsHelpUrl);
            public static string ListOptionsPage => "s" + nameof(ListOptionsPage);
            public static string HelpUrl => "s" + nameof(HelpUrl);
            public static string GeneralSettingsPage => "s" + nameof(GeneralSettingsPage);
            public static string ListEditorTitle => "s" + nameof(ListEditorTitle);
        }

        internal static class Labels2
        {
            public static string DefaultUrl => "s" + nameof(DefaultUrl);
            public static string AlternateUrl => "s" + nameof(AlternateUrl);
        }

        internal static class e
        {
            public static string tp => "s" + nameof(tp);
            public static string tr => "s" + nameof(tr);
        }

        internal static class i
        {
            public static string ty => "s" + nameof(ty);
        }

        internal static class a
        {
            public static string UI => "s" + nameof(UI);
        }

        internal static class ProtocolLinks
        {
            public static string RulesHelp => "s" + nameof(RulesHelp);
        }

        internal static class AccountLinks
        {
            public static string EditHelp => "s" + nameof(EditHelp);
            public static string AddHelp => "s" + nameof(AddHelp);
        }

        internal static class DialogMode
        {
            public static string EntryListUrl => "s" + nameof(EntryListUrl);
            public static string AddEntriesSummary => "s" + nameof(AddEntriesSummary);
            public static string EditEntriesSummary => "s" + nameof(EditEntriesSummary);
        }

        internal static class Links
        {
            public static string IpLookupUrl => "s" + nameof(IpLookupUrl);
        }

        internal static class LinkBuilder
        {
            public static string tf => "s" + nameof(tf);
            public static string td(string page) => "s" + nameof(td) + page;
        }

        internal static class UsernameHelp
        {
            public static string Url => "s" + nameof(UsernameHelp);
        }

        internal static class AddressHelp
        {
            public static string Url => "s" + nameof(AddressHelp);
        }
    }
}
