/*
 * Event data carrying a Version, formatted as major.minor.build.
 */
using System;

internal sealed class VersionInfo : EventArgs {
  public Version Version;

  public string Format() {
    return this.Version.ToString(3);
  }
}
