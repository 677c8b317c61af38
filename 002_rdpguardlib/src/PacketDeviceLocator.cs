/*
 * Looks up Pcap live capture devices on this machine by exact name or description, and exposes
 * them as ConfigEntry records. The device list is enumerated once, lazily, and shared by every
 * lookup.
 */
using System;
using System.Linq;
using PcapDotNet.Core;

static class PacketDeviceLocator
{ public
  static LivePacketDevice FindByDescription( string inDescription
                                           )
  => NPcapDevice_AvailableDevices.Value
    .Where( D => D.Description == inDescription )
    .FirstOrDefault()
    ;

  public
  static LivePacketDevice FindByName( string inName
                                    )
  => NPcapDevice_AvailableDevices.Value
    .Where( D => D.Name == inName )
    .FirstOrDefault()
    ;

  /// <summary>
  /// Enumerated on first use only, so devices appearing later are not seen by either lookup or by
  /// AllDeviceInfos.
  /// </summary>
  private static readonly Lazy
                         < LivePacketDevice[] > NPcapDevice_AvailableDevices = new Lazy
                                                                                  < LivePacketDevice[] >
                                                                                  ( () => LivePacketDevice.AllLocalMachine
                                                                                                          .ToArray()
                                                                                  );

  /// <summary>
  /// Each device maps to one entry: Name to Name, Description to Value, Attributes to Mode, in
  /// enumeration order.
  /// </summary>
  public static Lazy
              < ConfigEntry[]
              > AllDeviceInfos = new Lazy
                               < ConfigEntry[]
                               >( () =>
                                  NPcapDevice_AvailableDevices.Value
                                                             .Select( N =>
                                                                      new ConfigEntry
                                                                      { Name   = N.Name,
                                                                        Value  = N.Description,
                                                                        Mode   = N.Attributes
                                                                      }
                                                                    )
                                                             .ToArray()
                                );
}
