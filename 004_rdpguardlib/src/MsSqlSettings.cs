/*
 * MS SQL engine settings holding integer IDs, saved under the Ports key, and optional names, saved
 * under the Instances key. Loading sets the log monitoring method, and the log-method summary
 * lists both arrays.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class MsSqlSettings : EngineSettings
{
  public const string SettingsName = "MsSqlSettings";
  private static readonly int[] DEFAULT_INSTANCE_IDS = new int[] { 18456, 17832, 17836 };
  private static readonly string PORTS_FIELD_NAME = "Ports";
  private static readonly string INSTANCES_FIELD_NAME = "Instances";
  /// <summary>
  /// Starts out referring to the shared static default array, not a copy of it.
  /// </summary>
  public int[] InstanceIds = DEFAULT_INSTANCE_IDS;
  public string[] DatabaseNames = new string[0];

  public override string Protocol
  {
    get
    {
      return "MS SQL";
    }
  }

  protected override void SerializeEngineSpeificFields(Dictionary<string, object> _dic)
  {
    _dic.Add(PORTS_FIELD_NAME, InstanceIds);
    // Empty names are left out. On load a missing Instances key keeps the empty default, while a
    // missing Ports key gives a null token and ToObject then throws.
    if (DatabaseNames.Any())
      _dic.Add(INSTANCES_FIELD_NAME, DatabaseNames);
  }

  protected override void DeserializeEngineSpeificFields(JObject _jo)
  {
    Method = MonitoringMethod.Log;
    InstanceIds = _jo[PORTS_FIELD_NAME].ToObject<int[]>();
    JToken instances;
    if (_jo.TryGetValue(INSTANCES_FIELD_NAME, out instances))
      DatabaseNames = instances.ToObject<string[]>();
  }

  protected override void LogMonitoringMethodDetailsToHumanReadableString(StringBuilder _sb)
  {
    _sb.Append("Ports: [" + string.Join<int>(", ", (IEnumerable<int>)this.InstanceIds) + "], ");
    if (this.DatabaseNames.Any())
      _sb.Append("Instances: [" + string.Join(", ", this.DatabaseNames) + "], ");
  }
}
