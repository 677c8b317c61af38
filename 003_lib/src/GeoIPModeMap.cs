/*
 * Binds GeoIPMode.Deny and GeoIPMode.Allow to looked-up strings through the StringValueMap base,
 * which also receives GeoIPMode.Unknown and null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using rdpguard.lib;

sealed class GeoIPModeMap : StringValueMap<GeoIPMode>
{
    private static readonly Lazy<GeoIPModeMap> instance = new Lazy<GeoIPModeMap>(() => new GeoIPModeMap());

    public GeoIPModeMap() : base(new Dictionary<GeoIPMode, string>
    {
        [GeoIPMode.Deny] = ResourceStrings.Lookup(57747),
        [GeoIPMode.Allow] = ResourceStrings.Lookup(57735)
    }, GeoIPMode.Unknown, null)
    { }
}
