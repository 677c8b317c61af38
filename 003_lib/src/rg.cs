using System;
using System.Linq;
using System.Threading;

internal sealed class ItemTitleSetting : TextSettingBase
{
  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(43134);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(43126);
    }
  }

  protected override string Description
  {
    get
    {
      // The help text is built from the host's d.c, a resource text, this setting's display name
      // and a closing resource text, in that order. The other Description properties follow the
      // same layout.
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(43102), this.DisplayName, ResourceTable.a(43100));
    }
  }

  protected override string ReadTitle(SettingStore store)
  {
    // Stored encoded: TextEncoder.d on write and TextEncoder.c on read, so both must stay paired
    // for field d.
    return TextEncoder.c(store.d);
  }

  protected override void WriteTitle(SettingStore store, string value)
  {
    store.d = TextEncoder.d(value);
  }
}

internal sealed class ItemSubtitleSetting : TextSettingBase
{
  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(43018);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(43013);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(43492), this.DisplayName, ResourceTable.a(43482));
    }
  }

  protected override string ReadSubtitle(SettingStore store)
  {
    return TextEncoder.c(store.h);
  }

  protected override void WriteSubtitle(SettingStore store, string value)
  {
    store.h = TextEncoder.d(value);
  }
}

internal sealed class ItemCaptionSetting : TextSettingBase
{
  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(43403);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(43399);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(43363), this.DisplayName, ResourceTable.a(43361));
    }
  }

  protected override string ReadCaption(SettingStore store)
  {
    return TextEncoder.c(store.i);
  }

  protected override void WriteCaption(SettingStore store, string value)
  {
    store.i = TextEncoder.d(value);
  }
}

internal sealed class ItemFooterSetting : TextSettingBase
{
  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(43283);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(43265);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(43751), this.DisplayName, ResourceTable.a(43749));
    }
  }

  protected override string ReadFooter(SettingStore store)
  {
    return TextEncoder.c(store.j);
  }

  protected override void WriteFooter(SettingStore store, string value)
  {
    store.j = TextEncoder.d(value);
  }
}

internal sealed class EventHandlerBinder : fn
{
  protected override ev CreateValueSource
  {
    get
    {
      return new dp();
    }
  }

  public override void BindAndSubscribe(string[] args)
  {
    // Returns quietly when this.a cannot resolve a target and key from the arguments; nothing is
    // subscribed in that case.
    if (!this.a(args, out var target, out var key))
      return;
    // The subscription is made on a fresh dq each call; b() starts it with the handler already
    // set.
    new dq()
    {
      // bum is cleared here but left at its default in SimpleEventBinder.
      bum = false,
      d = new EventHandler<jp>((sender, e) => this.a(key, target, e.byj))
    }.b();
  }
}

internal sealed class SimpleEventBinder : fo
{
  protected override ev CreateValueSource
  {
    get
    {
      return new dp();
    }
  }

  public override void BindSimpleEvent(string[] args)
  {
    if (!this.a(args, out var target, out var key))
      return;
    new dq()
    {
      // Each event passes the value read through this.a(key, target) to gn.q.
      d = new EventHandler<jp>((sender, e) => gn.q(this.a(key, target)))
    }.b();
  }
}

internal sealed class EnumArrayValueSetting : fx
{
  protected override ev d
  {
    get
    {
      return new dw();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(43635);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(43625);
    }
  }

  protected override string Description
  {
    get
    {
      string separator = ResourceTable.a(43601);
      // The help text lists every name in ln.b.e in lower case, joined by ResourceTable.a(43601).
      // Reading and writing go through the ln.b indexer, so typed input must be in a form that
      // indexer accepts.
      string values = string.Join(separator, ln.b.e.Select(name => name.ToLower()));
      return string.Concat(new string[] { ((SettingHost) this).d.c, ResourceTable.a(43604), this.DisplayName, ResourceTable.a(43594), values, ResourceTable.a(43537) });
    }
  }

  public override string ReadArrayValue(km settings)
  {
    return ln.b[settings.k_];
  }

  public override void WriteArrayValue(km settings, string value)
  {
    // Text is turned into the stored value by the ln.b indexer; an unknown name is handled by that
    // indexer, not here.
    settings.k_ = ln.b[value];
  }
}

internal sealed class NestedStringSetting : fx
{
  protected override ev d
  {
    get
    {
      return new dw();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(43530);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(43527);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(44013), this.DisplayName, ResourceTable.a(44003));
    }
  }

  public override string ReadNestedText(km settings)
  {
    return TextEncoder.c(settings.p.i);
  }

  public override void WriteNestedText(km settings, string value)
  {
    settings.p.i = TextEncoder.d(value);
  }
}

internal sealed class LowerCaseArraySetting : ea
{
  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(43932);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(43921);
    }
  }

  protected override string Description
  {
    get
    {
      string separator = ResourceTable.a(43904);
      // Same pattern as EnumArrayValueSetting, but over ke.b and stored in byz.
      string values = string.Join(separator, ke.b.e.Select(name => name.ToLower()));
      return string.Concat(new string[] { ((SettingHost) this).d.c, ResourceTable.a(43911), this.DisplayName, ResourceTable.a(43909), values, ResourceTable.a(43856) });
    }
  }

  protected override string ReadLowerArrayValue(kf settings)
  {
    return ke.b[settings.byz];
  }

  protected override void WriteLowerArrayValue(kf settings, string value)
  {
    settings.byz = ke.b[value];
  }
}

internal sealed class RawStringSetting : ea
{
  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(43861);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(43853);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(43827), this.DisplayName, ResourceTable.a(43825));
    }
  }

  protected override string ReadRawText(kf settings)
  {
    // Stored and returned as it is, with no TextEncoder step, unlike PathSetting.
    return settings.bza;
  }

  protected override void WriteRawText(kf settings, string value)
  {
    settings.bza = value;
  }
}

internal sealed class IntegerSetting : ea
{
  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(44283);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(44284);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(44271), this.DisplayName, ResourceTable.a(44269));
    }
  }

  protected override string ReadInteger(kf settings)
  {
    return settings.c.ToString();
  }

  protected override void WriteInteger(kf settings, string value)
  {
    // int.Parse throws on empty, non-numeric or out-of-range text such as "2147483648", and
    // settings.c is then left unchanged.
    settings.c = int.Parse(value);
  }
}

internal sealed class PathSetting : ea
{
  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(44222);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(44201);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(44182), this.DisplayName, ResourceTable.a(44180));
    }
  }

  protected override string ReadPath(kf settings)
  {
    return TextEncoder.c(settings.d);
  }

  protected override void WritePath(kf settings, string value)
  {
    // The value passes through TextEncoder.d before it is stored and through TextEncoder.c when
    // read, so stored field d never holds the raw text.
    settings.d = TextEncoder.d(value);
  }
}

internal sealed class TextSetting : ea
{
  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(44090);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(44083);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(44070), this.DisplayName, ResourceTable.a(44068));
    }
  }

  protected override string ReadText(kf settings)
  {
    return settings.e;
  }

  protected override void WriteText(kf settings, string value)
  {
    settings.e = value;
  }
}

internal sealed class FormatSetting : ea
{
  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(44525);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(44506);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(44489), this.DisplayName, ResourceTable.a(44495));
    }
  }

  protected override string ReadFormat(kf settings)
  {
    return settings.f;
  }

  protected override void WriteFormat(kf settings, string value)
  {
    settings.f = value;
  }
}

internal sealed class GroupSetting : ea
{
  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(44436);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(44431);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(44412), this.DisplayName, ResourceTable.a(44402));
    }
  }

  protected override string ReadGroup(kf settings)
  {
    return settings.g;
  }

  protected override void WriteGroup(kf settings, string value)
  {
    settings.g = value;
  }
}

internal sealed class ColorSetting : ga
{
  protected override ev d
  {
    get
    {
      return new ei();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(44356);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(44337);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(44304), this.DisplayName, ResourceTable.a(44310));
    }
  }

  public override string ReadColor(b settings)
  {
    // Each colour setting reads and writes the i field of its own sub-object: e, f, g, d or c.
    return TextEncoder.c(settings.e.i);
  }

  public override void WriteColor(b settings, string value)
  {
    settings.e.i = TextEncoder.d(value);
  }
}

internal sealed class SecondaryColorSetting : ga
{
  protected override ev d
  {
    get
    {
      return new ei();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(44737);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(44726);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(44689), this.DisplayName, ResourceTable.a(44695));
    }
  }

  public override string ReadSecondaryColor(b settings)
  {
    return TextEncoder.c(settings.f.i);
  }

  public override void WriteSecondaryColor(b settings, string value)
  {
    settings.f.i = TextEncoder.d(value);
  }
}

internal sealed class TertiaryColorSetting : ga
{
  protected override ev d
  {
    get
    {
      return new ei();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(44609);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(44595);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(44575), this.DisplayName, ResourceTable.a(44573));
    }
  }

  public override string ReadTertiaryColor(b settings)
  {
    return TextEncoder.c(settings.g.i);
  }

  public override void WriteTertiaryColor(b settings, string value)
  {
    settings.g.i = TextEncoder.d(value);
  }
}

internal sealed class BorderColorSetting : ga
{
  protected override ev d
  {
    get
    {
      return new ei();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(45000);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(44999);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(44974), this.DisplayName, ResourceTable.a(44972));
    }
  }

  public override string ReadBorderColor(b settings)
  {
    return TextEncoder.c(settings.d.i);
  }

  public override void WriteBorderColor(b settings, string value)
  {
    settings.d.i = TextEncoder.d(value);
  }
}

internal sealed class ShadowColorSetting : ga
{
  protected override ev d
  {
    get
    {
      return new ei();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(44902);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(44892);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(44870), this.DisplayName, ResourceTable.a(44868));
    }
  }

  public override string ReadShadowColor(b settings)
  {
    return TextEncoder.c(settings.c.i);
  }

  public override void WriteShadowColor(b settings, string value)
  {
    settings.c.i = TextEncoder.d(value);
  }
}

internal sealed class OpacitySetting : ga
{
  protected override ev d
  {
    get
    {
      return new ei();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(41209);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(41198);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(41168), this.DisplayName, ResourceTable.a(41174));
    }
  }

  public override string ReadOpacity(b settings)
  {
    return settings.j.h.ToString();
  }

  public override void WriteOpacity(b settings, string value)
  {
    // Any text int.Parse accepts is stored, including negatives; no range is checked here.
    settings.j.h = int.Parse(value);
  }

  /// <summary>
  /// Runs gn.h after the write. ArchiveWatcherSetting calls the same gn.h as part of its reload.
  /// </summary>
  protected override void ApplyOpacityDefaults()
  {
    gn.h();
  }
}

internal sealed class LinkedArraySetting : ga
{
  protected override ev d
  {
    get
    {
      return new ei();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(41114);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(41110);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(41090), this.DisplayName, ResourceTable.a(41088));
    }
  }

  public override string ReadLinkedValue(b settings)
  {
    // Looked up through global::a.b, so the reading and writing depend on that table's indexer in
    // both directions.
    return global::a.b[settings.m];
  }

  public override void WriteLinkedValue(b settings, string value)
  {
    settings.m = global::a.b[value];
  }
}

internal sealed class LayoutSetting : fx
{
  protected override ev d
  {
    get
    {
      return new eq();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(40963);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(41467);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(41447), this.DisplayName, ResourceTable.a(41445));
    }
  }

  public override string ReadLayout(km settings)
  {
    return TextEncoder.c(settings.aj.i);
  }

  public override void WriteLayout(km settings, string value)
  {
    settings.aj.i = TextEncoder.d(value);
  }

  /// <summary>
  /// Runs gn.ad after the write. ArchiveWatcherSetting calls gn.ad as well.
  /// </summary>
  protected override void ApplyLayoutDefaults()
  {
    gn.ad();
  }
}

internal sealed class SpacingSetting : fx
{
  protected override ev d
  {
    get
    {
      return new es();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(41367);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(41349);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(41327), this.DisplayName, ResourceTable.a(41325));
    }
  }

  public override string ReadSpacing(km settings)
  {
    return TextEncoder.c(settings.r.i);
  }

  public override void WriteSpacing(km settings, string value)
  {
    settings.r.i = TextEncoder.d(value);
  }
}

internal sealed class WidthSetting : fx
{
  protected override ev d
  {
    get
    {
      return new ex();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(41542);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(41524);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(41473), this.DisplayName, ResourceTable.a(41479));
    }
  }

  public override string ReadWidth(km settings)
  {
    return settings.s.h.ToString();
  }

  public override void WriteWidth(km settings, string value)
  {
    // Same parsing rule as the other int fields: int.Parse throws on bad input, and h keeps its
    // old value.
    settings.s.h = int.Parse(value);
  }
}

internal sealed class HeightSetting : fx
{
  protected override ev d
  {
    get
    {
      return new ex();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(41896);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(41886);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(41836), this.DisplayName, ResourceTable.a(41826));
    }
  }

  public override string ReadHeight(km settings)
  {
    return settings.u.h.ToString();
  }

  public override void WriteHeight(km settings, string value)
  {
    settings.u.h = int.Parse(value);
  }
}

internal sealed class DepthSetting : fx
{
  protected override ev d
  {
    get
    {
      return new ex();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(41751);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(41740);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(42208), this.DisplayName, ResourceTable.a(42214));
    }
  }

  public override string ReadDepth(km settings)
  {
    return settings.t.h.ToString();
  }

  public override void WriteDepth(km settings, string value)
  {
    settings.t.h = int.Parse(value);
  }
}

internal sealed class ArchiveWatcherSetting : fx
{
  /// <summary>
  /// Set by WriteWatcherState and read by ApplyWatcherState, so a write must come before the apply
  /// on the same instance.
  /// </summary>
  private bool stateChanged;

  protected override ev d
  {
    get
    {
      return new ex();
    }
  }

  public override string DisplayName
  {
    get
    {
      return ResourceTable.a(42149);
    }
  }

  protected override string Caption
  {
    get
    {
      return ResourceTable.a(42143);
    }
  }

  protected override string Description
  {
    get
    {
      return string.Concat(((SettingHost) this).d.c, ResourceTable.a(42097), this.DisplayName, ResourceTable.a(42103));
    }
  }

  protected override void ReportStatus()
  {
    base.ReportStatus();
    // Printed after the base status so this extra line always follows the standard output.
    fe.b(ResourceTable.a(42021));
  }

  public override string ReadWatcherState(km settings)
  {
    // When the flag is set, the fixed text ResourceTable.a(42464) is shown in place of the list,
    // even if bzp still holds entries.
    if (!settings.l_.f)
      return kk.a(settings.l_.bzp);
    return ResourceTable.a(42464);
  }

  public override void WriteWatcherState(km settings, string value)
  {
    kl state = new kl();
    // The flag is set only on an exact, case-sensitive match with ResourceTable.a(42470); any
    // other text is parsed as a list by kk.b.
    state.f = ResourceTable.a(42470) == value;
    state.bzp = kk.b(value, null);
    // An empty list from kk.b forces the flag on, so any input that yields no entries is stored
    // the same way as the ResourceTable.a(42470) keyword.
    if (!state.bzp.Any())
      state.f = true;
    // Compared against the stored state before it is replaced, so ApplyWatcherState reloads only
    // when a write changed something; a write of the same state skips the reload and wait.
    this.stateChanged = state != settings.l_;
    settings.l_ = state;
  }

  protected override void ApplyWatcherState()
  {
    if (!this.stateChanged)
      return;
    // The service must finish handling the new state before gn.h, gn.ad and gn.ac run, so the wait
    // comes first.
    this.WaitForWatcherSignal();
    gn.h();
    gn.ad();
    gn.ac();
  }

  /// <summary>
  /// Blocks the calling thread until the service raises gn.cj after gn.v(kt.d). There is no
  /// timeout, so if the signal never comes this call never returns.
  /// </summary>
  private void WaitForWatcherSignal()
  {
    AutoResetEvent signal = new AutoResetEvent(false);
    // The handler is attached before gn.v is called, so a signal raised during or right after that
    // call is not lost. The handler is never removed.
    gn.cj += new EventHandler((sender, e) => signal.Set());
    gn.v(kt.d);
    signal.WaitOne();
  }
}
