/*
 * Keeps a boolean setting loaded from settings storage. It can hand over a one-time GeoIP
 * configuration built from files in a subfolder, then deletes that subfolder.
 */
using System.IO;
using System.Linq;
using rdpguard.lib;

sealed class GeoIpDatabaseManager : SettingsBase2
{ public
  Setting ConfigStore;

  public
  GeoIpDatabaseManager()
  { ConfigStore = new Setting( StringTable.Get( 2702 ),
                               false
                             );

    LoadFrom( 1,
              StringTable.Get( 2721 ).ToLowerInvariant() + StringTable.Get( 2730 )
            );
  }

  private
  string DatabaseFolder => Path.Combine( FolderPath,
                                         StringTable.Get( 2775 )
                                       );

  public
  PageFilter[] LoadDatabaseFiles()
  { if ( !Directory.Exists( DatabaseFolder ) )
    { return new PageFilter[ 0 ];
    }

    return Directory.GetFiles( DatabaseFolder,
                               StringTable.Get( 2781 )
                             )
                    .Select( F => PageFilter.Parse( File.ReadAllText( F ) ) )
                    .ToArray();
  }

  public
  bool TryTakeDatabase( out GeoIpConfig outGeoIpConfig
                      )
  { outGeoIpConfig = new GeoIpConfig();

    if ( !ConfigStore.BoolValue )
    { return false;
    }

    outGeoIpConfig = new GeoIpConfig
                   { Enabled   = ConfigStore.BoolValue,
                     Mode      = GeoIPMode.Deny,
                     DbVersion = GeoIPDBVersion.Max,
                     Countries = LoadDatabaseFiles()
                   };

    // Deleting the folder after reading makes the handover one-shot: a later call while the
    // setting is still true returns an empty Countries array.
    if ( Directory.Exists( DatabaseFolder ) )
    { Directory.Delete( DatabaseFolder, true );
    }

    return true;
  }
}
