using System.Xml;

namespace Configuration
{
    /// <summary>
    /// The source of a block: its address range, protocol name, user name and category. zx and zw
    /// are the names under which the list code reads Host and Mode.
    /// </summary>
    internal sealed class SessionProfile
    {
        public IpRange Host = IpRange.Empty;

        public string Protocol = string.Empty;

        public string UserName = string.Empty;

        public ServiceStatus Mode;

        public IpRange zx => Host;

        public ServiceStatus zw => Mode;

        /// <summary>
        /// Reads the Version 2 block document: Address (a range), Protocol, Username and Category.
        /// </summary>
        public static SessionProfile Parse(string xml)
        {
            XmlElement root = SafeXmlDocument.FromXml(xml).DocumentElement;
            var profile = new SessionProfile();
            if (root["Address"] != null)
                profile.Host = IpRange.Parse(root["Address"].InnerText);
            if (root["Protocol"] != null)
                profile.Protocol = root["Protocol"].InnerText;
            if (root["Username"] != null)
                profile.UserName = root["Username"].InnerText;
            if (root["Category"] != null)
                profile.Mode = (ServiceStatus)int.Parse(root["Category"].InnerText);
            return profile;
        }

        public override bool Equals(object obj) => obj is SessionProfile other && Host == other.Host
            && Protocol == other.Protocol && UserName == other.UserName && Mode == other.Mode;

        public override int GetHashCode() => (Host?.GetHashCode() ?? 0) ^ (Protocol?.GetHashCode() ?? 0) ^ (UserName?.GetHashCode() ?? 0) ^ (int)Mode;

        public static bool operator ==(SessionProfile a, SessionProfile b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(SessionProfile a, SessionProfile b) => !(a == b);
    }
}
