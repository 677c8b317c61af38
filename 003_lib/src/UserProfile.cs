using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// An entry is a short id, an on/off flag, one provider and its attached data, convertible to and
/// from XML and dictionaries.
/// </summary>
internal sealed class UserProfile
{
    public string DisplayName
    {
        get
        {
            return displayName;
        }
        private set
        {
            displayName = value;
        }
    }
    /// <summary>
    /// Every new entry gets a fresh short id; the readers overwrite it only when the stored form
    /// carries one.
    /// </summary>
    private string displayName = Utilities.ShortIds.GenerateShortId();
    public ItemFactory ActiveProvider;
    public ItemData Content;
    public bool IsEnabled = true;

    /// <summary>
    /// ActiveProvider and Content must be set before this is called, since both are serialised
    /// unconditionally.
    /// </summary>
    public string BuildReport()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(ResourceStrings.Lookup(4804));
        builder.AppendFormat(ResourceStrings.Lookup(4906), ResourceStrings.Lookup(4889), DisplayName);
        builder.AppendFormat(ResourceStrings.Lookup(4906), ResourceStrings.Lookup(4878), IsEnabled);
        builder.AppendFormat(ResourceStrings.Lookup(4906), ResourceStrings.Lookup(4867), ActiveProvider.ToXml());
        builder.AppendFormat(ResourceStrings.Lookup(4906), ResourceStrings.Lookup(4976), Content.ToXml());
        builder.AppendFormat(ResourceStrings.Lookup(4965));
        return builder.ToString();
    }

    /// <summary>
    /// A missing provider element falls back to building a default provider from the stored integer
    /// kind, so older entries that held only the kind still load.
    /// </summary>
    public static UserProfile FromXml(string xml)
    {
        var document = SafeXmlDocument.Parse(xml);
        var root = document.RootElement;
        var profile = new UserProfile
        {
            IsEnabled = bool.Parse(root[ResourceStrings.Lookup(4949)].InnerText),
            Content = ItemData.FromXml(root[ResourceStrings.Lookup(4938)].InnerXml, null)
        };
        if (root[ResourceStrings.Lookup(5137)] != null)
        {
            profile.DisplayName = root[ResourceStrings.Lookup(5137)].InnerText;
        }
        // The two checks are exclusive, so exactly one branch sets ActiveProvider.
        if (root[ResourceStrings.Lookup(5123)] == null)
        {
            profile.ActiveProvider = ItemFactory.Create((DefaultTarget)int.Parse(root[ResourceStrings.Lookup(5219)].InnerText), string.Empty);
        }
        if (root[ResourceStrings.Lookup(5123)] != null)
        {
            profile.ActiveProvider = ItemFactory.FromXml(root[ResourceStrings.Lookup(5123)].InnerXml);
        }
        return profile;
    }

    /// <summary>
    /// The flag is written as a string, which FromDictionary parses back with bool.Parse; detailed
    /// is passed only to the data.
    /// </summary>
    public Dictionary<string, object> ToDictionary(bool detailed = false)
    {
        return new Dictionary<string, object>
        {
            {
                ResourceStrings.Lookup(5291),
                DisplayName
            },
            {
                ResourceStrings.Lookup(5272),
                IsEnabled.ToString()
            },
            {
                ResourceStrings.Lookup(5264),
                ActiveProvider.ToDictionary()
            },
            {
                ResourceStrings.Lookup(5262),
                Content.ToDictionary(detailed)
            }
        };
    }

    /// <summary>
    /// All four keys must be present and of the expected types, or the lookup or cast throws.
    /// </summary>
    public static UserProfile FromDictionary(Dictionary<string, object> values)
    {
        return new UserProfile
        {
            DisplayName = (string)values[ResourceStrings.Lookup(5259)],
            IsEnabled = bool.Parse((string)values[ResourceStrings.Lookup(5254)]),
            ActiveProvider = ItemFactory.FromDictionary((Dictionary<string, object>)values[ResourceStrings.Lookup(5374)]),
            Content = ItemData.FromDictionary((Dictionary<string, object>)values[ResourceStrings.Lookup(5364)])
        };
    }
}
