/*
 * Holds one configurable entry whose integer Mode (0 to 3) decides which other fields Validate
 * checks. Matches tests an alert against Kind, and Clone makes a copy with its own Tags array.
 * Validate stops at the first failed check and returns that check's message from the string table,
 * or returns null when every check passes.
 */
using System;
using System.Linq;
using static StringTable;

sealed partial class CacheEntry2
{
    /// <summary>
    /// 999 hours in minutes, which is 59940; this is the upper bound for TimeoutMinutes in mode 0
    /// and for Limit in modes 2 and 3.
    /// </summary>
    public static readonly int MaxDurationMinutes = (int)TimeSpan.FromHours(999).TotalMinutes;

    public static readonly int[] AllowedKeySizes = [16, 20, 24, 28];

    public string KeyId = IdHelpers.Ids.GenerateShortId();

    public string Name = string.Empty;

    public bool Enabled = true;

    public int Mode;

    public int Kind = -1;

    public int Copies;

    public int TimeoutMinutes;

    public int LifetimeHours;

    public string[] Tags = Array.Empty<string>();

    public bool Legacy = true;

    public int Strict;

    public int Rounds = 10;

    public int Limit = 10;

    public int KeySize = 24;

    /// <summary>
    /// Kind -1 matches any alert; otherwise the alert's Label is mapped through StatusTable and the
    /// result is compared with Kind.
    /// </summary>
    public bool Matches(Alert a) => Kind == -1 || Kind == StatusTable.Instance[a.Label];

    /// <summary>
    /// Creates a deep clone of this instance.
    /// </summary>
    /// <returns>A cloned `CacheEntry2` instance with the same values.</returns>
    public CacheEntry2 Clone()
    {
        // Tags is copied into a new array so the clone's tags can change independently; a null
        // Tags stays null.
        CacheEntry2 v = new()
        {
            KeyId = KeyId,
            Name = Name,
            Enabled = Enabled,
            Mode = Mode,
            Kind = Kind,
            Copies = Copies,
            TimeoutMinutes = TimeoutMinutes,
            LifetimeHours = LifetimeHours,
            Tags = Tags?.ToArray(),
            Legacy = Legacy,
            Strict = Strict,
            Rounds = Rounds,
            Limit = Limit,
            KeySize = KeySize
        };

        return v;
    }

    /// <summary>
    /// Validates the settings.
    /// (A null return value indicates data is valid; otherwise an invalid-reason string is returned.)
    /// </summary>
    /// <returns>Null on data validation success; user-readable explanation on failure.</returns>
    public string Validate()
    {
        if (!IdHelpers.Ids.HasExpectedLength(KeyId))
            return bj(19852);
        if (string.IsNullOrWhiteSpace(Name) || Name.Length > 100)
            return bj(19097);

        if (Mode != 0 && Mode != 1 && Mode != 2 && Mode != 3)
            return bj(19121);

        // Because && binds tighter than ||, this fails when a set Kind is unknown to StatusTable,
        // or when mode 0 leaves Kind at -1.
        if ((Kind != -1) && !StatusTable.Instance.d.Contains(Kind) || (Mode == 0 && Kind == -1))
            return bj(19113);

        if (LifetimeHours < 1 || LifetimeHours > 8760)
            return bj(19149);

        if (Mode == 0)
        {
            if (Copies < 1 || Copies > 100)
                return bj(19170);
            if (TimeoutMinutes < 1 || TimeoutMinutes > MaxDurationMinutes)
                return bj(19299);
        }

        if (Mode == 1)
        {
            if (Tags is null || Tags.Length == 0 || Tags.Length > 1000 || Tags.Any(a => string.IsNullOrWhiteSpace(a) || a.Length > 256))
                return bj(19370);
        }

        if (Mode == 2)
        {
            if (Strict != 0 && Strict != 1)
                return bj(18459);

            if (!AllowedKeySizes.Contains(KeySize))
                return bj(15331);
            // The Rounds ceiling shrinks as KeySize grows: a KeySize of 24 gives 1 << 8, so 256 is
            // allowed; 16 allows 65536, and 28 allows only 16.
            if (Rounds < 2 || Rounds > 1 << (32 - KeySize))
                return bj(14343);
        }

        if (Mode == 3)
        {
            if (Rounds < 2 || Rounds > 1000)
                return bj(14469);
        }

        if (Mode == 2 || Mode == 3)
        {
            if (Limit < 1 || Limit > MaxDurationMinutes)
                return bj(14509);
        }

        return null;
    }
}
