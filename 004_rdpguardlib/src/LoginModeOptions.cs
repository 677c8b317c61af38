/*
 * Lazily built single instance mapping the Login and Plain modes to resource-table labels, with
 * LoginMode.Unknown passed to the LabelMap base as its second argument.
 */
using System;
using System.Collections.Generic;

public class LoginModeOptions : LabelMap<LoginMode>
{
  private static readonly Lazy<LoginModeOptions> lazyInstance = new Lazy<LoginModeOptions>(() => new LoginModeOptions());

  public static LoginModeOptions Instance
  {
    get
    {
      return lazyInstance.Value;
    }
  }

  private LoginModeOptions()
    : base(new Dictionary<LoginMode, string>
    {
      { LoginMode.Login, ResourceStringTable.GetString(20607) },
      { LoginMode.Plain, ResourceStringTable.GetString(20583) }
    }, LoginMode.Unknown)
  {
  }
}
