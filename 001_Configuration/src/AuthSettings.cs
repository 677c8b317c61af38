using System.Xml;

namespace Configuration
{
    /// <summary>
    /// How the secret of a task or account is kept: Kind is the password box mode (0 kept by the
    /// service, 1 entered, 2 empty, 3 saved), plus whether it is quoted, its description and the
    /// account variant.
    /// </summary>
    internal sealed class AuthSettings
    {
        public int Kind;

        public bool IsQuoted;

        public string Description;

        public int Variant;

        /// <summary>
        /// Settings for a secret entered in the editor: entered when given, empty otherwise.
        /// </summary>
        public static AuthSettings Create(string secret) => new AuthSettings { Kind = string.IsNullOrEmpty(secret) ? 2 : 1 };

        public string ToXml()
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement(nameof(AuthSettings));
            root.SetAttribute(nameof(Kind), Kind.ToString());
            root.SetAttribute(nameof(IsQuoted), IsQuoted.ToString());
            root.SetAttribute(nameof(Variant), Variant.ToString());
            if (Description != null)
                root.SetAttribute(nameof(Description), Description);
            return root.OuterXml;
        }

        /// <summary>
        /// A missing element gives null.
        /// </summary>
        public static AuthSettings FromXml(XmlElement element)
        {
            if (element == null)
                return null;
            XmlElement root = element.LocalName == nameof(AuthSettings) ? element : element[nameof(AuthSettings)] ?? element;
            int.TryParse(root.GetAttribute(nameof(Kind)), out int kind);
            bool.TryParse(root.GetAttribute(nameof(IsQuoted)), out bool quoted);
            int.TryParse(root.GetAttribute(nameof(Variant)), out int variant);
            return new AuthSettings
            {
                Kind = kind,
                IsQuoted = quoted,
                Variant = variant,
                Description = root.HasAttribute(nameof(Description)) ? root.GetAttribute(nameof(Description)) : null
            };
        }
    }
}
