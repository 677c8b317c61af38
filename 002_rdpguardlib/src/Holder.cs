/*
 * Records in settings slot 5 when a GeoIP configuration was stored, together with SHA-256
 * fingerprints of that configuration and of the current rule source. GetRemainingTime gives the
 * time left only when the stored ticks parse, the entry is younger than its lifetime (24 hours for
 * Deny, otherwise 23) and both fingerprints still equal freshly computed ones. In every other case
 * it returns zero. StoreEntry saves an entry only when the caller's key matches the current
 * configuration, and Clear empties the slot. Fingerprints are built by writing values through a
 * BinaryWriter, then hashing the bytes and encoding them as Base64, with lists sorted ordinally so
 * their order never changes the result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using rdpguard.lib;

[ SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed.") ]
internal sealed partial class Holder
{
    public static readonly Object SyncLock = new Object();

    public static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The shared instance uses SettingsStore.Instance and the real UTC clock.
    /// </summary>
    private static readonly Lazy<Holder> lazyInstance = new Lazy<Holder>(() => new Holder( SettingsStore.Instance ) );

    private readonly SettingsStore store;

    private readonly Func<DateTime> clock;

    public static Holder Instance => lazyInstance.Value;

    public Holder( SettingsStore settings, Func<DateTime> utcNow = null )
    {
        store = settings;
        // The clock can be injected for testing, and it defaults to DateTime.UtcNow.
        clock = utcNow ?? ( () => DateTime.UtcNow );
    }

    public TimeSpan GetRemainingTime( GeoIpConfig config )
    {
        var values = store.GetValues(5);

        // Any other count, such as the empty array written by Clear, counts as no stored entry.
        if( values.Length == 3 )
        {
            long ticks;

            // NumberStyles.None rejects signs, whitespace and separators, so only plain digits
            // parse.
            if( Int64.TryParse( values[0], NumberStyles.None, CultureInfo.InvariantCulture, out ticks ) )
            {
                // The range check keeps the DateTime constructor from throwing on a corrupt value.
                if( ticks >= 0 && ticks <= DateTime.MaxValue.Ticks )
                {
                    var age = clock() - new DateTime( ticks, DateTimeKind.Utc );

                    // For example, an entry stored 20 hours ago has 4 hours left in Deny mode and
                    // 3 in other modes, while a 23.5-hour-old entry is already expired in non-Deny
                    // mode.
                    var lifetime = TimeSpan.FromHours( config.Mode == rdpguard.lib.GeoIPMode.Deny ? 24 : 23 );

                    // A negative age, meaning a stored time in the future, also gives zero.
                    if( age >= TimeSpan.Zero && age < lifetime )
                    {
                        try
                        {
                            // Both fingerprints are recomputed on every call, and if computing
                            // them throws, the message is logged and zero is returned.
                            return ( values[1] != ComputeKey( config ) || values[2] != ComputeSourceKey( config.Mode ) ) ? TimeSpan.Zero : lifetime - age;
                        }
                        catch( Exception ex )
                        {
                            Logger.j(StringTable.bj(63703) + ex.Message);
                        }
                    }
                }
            }
        }

        return TimeSpan.Zero;
    }

    public void StoreEntry( GeoIpConfig config, String key )
    {
        // Comparing against a fresh key means a key computed before the configuration changed is
        // silently dropped.
        if( key != ComputeKey( config ) )  return;

        // Ticks are written with the invariant culture so they parse back in GetRemainingTime.
        store.SetValues( 5, new []{ clock().Ticks.ToString( CultureInfo.InvariantCulture ),
                                    key,
                                    ComputeSourceKey( config.Mode ) } );
    }

    public void Clear()
    {
        store.SetValues( 5, new String[]{} );
    }

    public static String ComputeKey( GeoIpConfig config )
    {
        // Any change in build version, the two mq values, the flags, the three rules' modes and
        // ports, the countries, the timed entries or the policy ranges produces a different key.
        return Hash( writer =>
        {
            writer.Write( BuildInfo.Version.ToString() );
            writer.Write( mq.cg_ ?? String.Empty );
            writer.Write( mq.ch_ ?? String.Empty );

            writer.Write( config.Enabled );
            writer.Write( ( int ) config.Mode );
            writer.Write( ( int ) config.DbVersion );
            writer.Write( config.ReportEnabled );
            writer.Write( config.NotifyDenied );
            writer.Write( config.LogRejected );
            writer.Write( config.LogBlocked );
            writer.Write( config.LogAllowed );

            foreach( var filter in new []{ config.PrimaryRule, config.SecondaryRule, config.TertiaryRule } )
            {
                writer.Write( ( int ) filter.Mode );

                WriteSorted( writer, filter.Ports.Select( port => port.ToString( CultureInfo.InvariantCulture ) ).ToArray() );
            }

            WriteSorted( writer, config.Countries.Select( country => country.Title ).ToArray() );

            WriteSorted( writer, config.TimedEntries.Select( entry => entry.DisplayName ).ToArray() );

            WriteSorted( writer, PolicyStore.Instance.Rules.Select( range => range.ToString() ).ToArray() );
        } );
    }

    private static String ComputeSourceKey( GeoIPMode mode )
    {
        // Deny mode reads from a SnapshotBuilder and the other modes read from a Probe, and either
        // source is disposed after hashing.
        using( var source = mode != GeoIPMode.Deny ? new Probe() : ( aj ) new SnapshotBuilder() )
        {
            var entries = source.a_;

            // In Deny mode only entries with at least one item labelled LabelKind.c contribute.
            if( mode == GeoIPMode.Deny )  entries = entries.Where( entry => entry.Items.Any( item => item.aqq.g == LabelKind.c ) ).ToArray();

            // Each entry is hashed separately and the hashes are then sorted, so the order of
            // entries does not affect the result.
            return Hash( writer => WriteSorted( writer, entries.Select( entry => Hash( entryWriter => WriteEntry( entryWriter, entry ) ) ).ToArray() ) );
        }
    }

    private static void WriteEntry( BinaryWriter writer, ConfigSource entry )
    {
        writer.Write( entry.Label ?? String.Empty );

        writer.Write( ( uint ) entry.Owner );

        // Both branches widen to int, so a 4-byte value is always written, with -1 marking a
        // missing value.
        writer.Write( entry.all.HasValue ? ( byte ) entry.all.Value : -1 );

        // When Detail is missing, zeros are written in both fields.
        writer.Write( entry.Detail.HasValue ? entry.Detail.Value.aob : ( ushort ) 0 );

        writer.Write( entry.Detail.HasValue ? entry.Detail.Value.aoc : ( ushort ) 0 );

        WriteSorted( writer, entry.Tags.Concat( entry.Items.Select( item => item.aqq.ala ) ).Select( range => range.ToString() ).ToArray() );
    }

    private static void WriteSorted( BinaryWriter writer, String[] values )
    {
        // The count prefix separates adjacent lists, so moving a value from one list to the next
        // still changes the hash.
        writer.Write( values.Length );

        // Ordinal sorting keeps the result independent of the current culture.
        foreach( var value in values.OrderBy( item => item, StringComparer.Ordinal ) ) writer.Write( value );
    }

    private static String Hash( Action<BinaryWriter> write )
    {
        using( var stream = new MemoryStream() )
        {
            using( var writer = new BinaryWriter( stream ) )
            {
                write( writer );

                // Flushing before ToArray makes sure all buffered bytes are included in the hash.
                writer.Flush();

                using( var sha = SHA256.Create() )
                {
                    return Convert.ToBase64String( sha.ComputeHash( stream.ToArray() ) );
                }
            }
        }
    }
}
