using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Engine settings that RuntimeSettings keeps but that have no fields of their own here.

public class ay : EngineSettings
{
  public override string Protocol => nameof(ay);

  protected override void SerializeEngineSpeificFields(Dictionary<string, object> _dic)
  {
  }

  protected override void DeserializeEngineSpeificFields(JObject _jo)
  {
  }
}

public class bh : ay
{
  public override string Protocol => nameof(bh);
}

public class bi : ay
{
  public override string Protocol => nameof(bi);
}

public class be : ay
{
  public override string Protocol => nameof(be);
}

public class bu : ay
{
  public override string Protocol => nameof(bu);
}

/// <summary>
/// The action taken on logon attempts, kept as JSON.
/// </summary>
public class bv
{
  public string a()
  {
    return JsonConvert.SerializeObject(this);
  }

  public static bv b(string text)
  {
    return string.IsNullOrEmpty(text) ? new bv() : JsonConvert.DeserializeObject<bv>(text);
  }
}
