using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Settings of one protocol engine, stored as Base64 of a JSON object: the common fields first,
/// then the engine's own.
/// </summary>
public abstract class EngineSettings
{
  private const string ENABLED_FIELD_NAME = "Enabled";
  private const string METHOD_FIELD_NAME = "Method";
  protected bool enabled;
  public MonitoringMethod Method = MonitoringMethod.Traffic;

  public abstract string Protocol { get; }

  public virtual ushort[] DefaultPorts
  {
    get
    {
      return new ushort[0];
    }
  }

  public virtual ProtocolType[] TransportProtocols
  {
    get
    {
      return new ProtocolType[1] { ProtocolType.Tcp };
    }
  }

  public bool Enabled
  {
    get
    {
      return enabled;
    }
    set
    {
      enabled = value;
    }
  }

  protected abstract void SerializeEngineSpeificFields(Dictionary<string, object> _dic);

  protected abstract void DeserializeEngineSpeificFields(JObject _jo);

  /// <summary>
  /// Serializes the settings; ao.c reads them back.
  /// </summary>
  public string a()
  {
    var dic = new Dictionary<string, object>
    {
      { ENABLED_FIELD_NAME, enabled },
      { METHOD_FIELD_NAME, (int)Method }
    };
    SerializeEngineSpeificFields(dic);
    return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dic)));
  }

  /// <summary>
  /// The common fields are read first, so an engine's own reader may override them.
  /// </summary>
  internal void Read(JObject _jo)
  {
    enabled = (bool)_jo[ENABLED_FIELD_NAME];
    Method = (MonitoringMethod)(int)_jo[METHOD_FIELD_NAME];
    DeserializeEngineSpeificFields(_jo);
  }

  public virtual string ToHumanReadableString()
  {
    if (!Enabled)
      return (string)null;
    StringBuilder stringBuilder = new StringBuilder(string.Format("Enabled: [{0}], ", Enabled));
    string serverType = ServerTypeToHumanReadableString();
    if (serverType != null)
      stringBuilder.Append("Server: [" + serverType + "], ");
    stringBuilder.Append(string.Format("Method: [{0}], ", Method));
    if (Method == MonitoringMethod.Log)
      LogMonitoringMethodDetailsToHumanReadableString(stringBuilder);
    else
      TrafficMonitoringMethodDetailsToHumanReadableString(stringBuilder);
    OtherDetailsToHumanReadableString(stringBuilder);
    return stringBuilder.ToString();
  }

  protected virtual void TrafficMonitoringMethodDetailsToHumanReadableString(StringBuilder _sb)
  {
    _sb.Append("Ports: [" + string.Join(", ", DefaultPorts) + "], ");
    _sb.Append("Protocols: [" + string.Join(", ", TransportProtocols.Select(p => p.ToString())) + "], ");
  }

  protected virtual void LogMonitoringMethodDetailsToHumanReadableString(StringBuilder _sb)
  {
  }

  protected virtual string ServerTypeToHumanReadableString()
  {
    return (string)null;
  }

  protected virtual void OtherDetailsToHumanReadableString(StringBuilder _sb)
  {
  }
}
