using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads engine settings of a given type from the text EngineSettings.a wrote.
/// </summary>
public static class ao
{
    /// <summary>
    /// Empty text gives the type's defaults; unreadable text is reported through ck and leaves the
    /// fields read before the failure.
    /// </summary>
    public static EngineSettings c(Type type, string text)
    {
        var settings = (EngineSettings)Activator.CreateInstance(type);
        if (string.IsNullOrEmpty(text))
            return settings;
        try
        {
            settings.Read(JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(Convert.FromBase64String(text))));
        }
        catch (Exception e)
        {
            ck.a(e);
        }
        return settings;
    }
}
