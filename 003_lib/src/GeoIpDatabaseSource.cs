/*
 * Provides one shared, lazily created map between GeoIP database versions and their text values.
 * Lite and Max are the mapped entries, and Unknown is passed to the base class as a further
 * argument.
 */
using System;
using System.Collections.Generic;

using rdpguard.lib;

internal sealed class GeoIpDatabaseSource : StringValueMap<GeoIPDBVersion>
{
  public static GeoIpDatabaseSource Instance => lazyInstance.Value;

  /// <summary>
  /// Lazy builds the single instance on the first read of Instance.
  /// </summary>
  private static readonly Lazy<GeoIpDatabaseSource> lazyInstance = new Lazy<GeoIpDatabaseSource>(() => new GeoIpDatabaseSource());

  private GeoIpDatabaseSource()
      : base(
          new Dictionary<GeoIPDBVersion, string>
          {
            { GeoIPDBVersion.Lite, ResourceStrings.Lookup(57738) },
            { GeoIPDBVersion.Max, ResourceStrings.Lookup(60196) },
          },
          GeoIPDBVersion.Unknown,
          null)
  {
  }
}
