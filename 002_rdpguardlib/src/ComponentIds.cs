using System;

/// <summary>
/// Each field is set once, when the type initializer first runs, by parsing a string from
/// StringTable as a GUID. If any string is null or not in GUID format, the Guid constructor throws
/// and the initializer fails. After that, every access to any field of this class throws
/// TypeInitializationException for the life of the AppDomain, so one bad entry disables all
/// identifiers.
/// </summary>
internal static class ComponentIds
{
    /// <summary>
    /// Initializers run in textual order, so a failure here stops every later field from being set.
    /// The number in a field's name is only its position. The argument to bj is a separate table
    /// key, and the two do not correspond.
    /// </summary>
    public static readonly Guid ComponentId01 = new Guid(StringTable.bj(30421));
    
    /// <summary>
    /// Blank lines split the fields into groups. A field's group is shown only by where it sits, so
    /// a new field belongs beside the others of its group.
    /// </summary>
    public static readonly Guid ComponentId02 = new Guid(StringTable.bj(21534));
    public static readonly Guid ComponentId03 = new Guid(StringTable.bj(21547));
    
    public static readonly Guid ComponentId04 = new Guid(StringTable.bj(21631));
    public static readonly Guid ComponentId05 = new Guid(StringTable.bj(21665));
    
    public static readonly Guid ComponentId06 = new Guid(StringTable.bj(12009));
    public static readonly Guid ComponentId07 = new Guid(StringTable.bj(12086));
    public static readonly Guid ComponentId08 = new Guid(StringTable.bj(12125));
    /// <summary>
    /// Keys are neither sorted nor contiguous: this entry uses 51925 while its neighbours use keys
    /// near 12000. A new entry's key cannot be worked out from an adjacent one.
    /// </summary>
    public static readonly Guid ComponentId09 = new Guid(StringTable.bj(51925));
    
    public static readonly Guid ComponentId10 = new Guid(StringTable.bj(11858));
    public static readonly Guid ComponentId11 = new Guid(StringTable.bj(11881));
    public static readonly Guid ComponentId12 = new Guid(StringTable.bj(11966));
    public static readonly Guid ComponentId13 = new Guid(StringTable.bj(11995));
    
    public static readonly Guid ComponentId14 = new Guid(StringTable.bj(21796));
    
    public static readonly Guid ComponentId15 = new Guid(StringTable.bj(21166));
    
    public static readonly Guid ComponentId16 = new Guid(StringTable.bj(21478));
    public static readonly Guid ComponentId17 = new Guid(StringTable.bj(20483));
    
    public static readonly Guid ComponentId18 = new Guid(StringTable.bj(13763));
    public static readonly Guid ComponentId19 = new Guid(StringTable.bj(12830));
    public static readonly Guid ComponentId20 = new Guid(StringTable.bj(12859));
    public static readonly Guid ComponentId21 = new Guid(StringTable.bj(12864));
    
    public static readonly Guid ComponentId22 = new Guid(StringTable.bj(30583));
    public static readonly Guid ComponentId23 = new Guid(StringTable.bj(29770));
    public static readonly Guid ComponentId24 = new Guid(StringTable.bj(29741));
    public static readonly Guid ComponentId25 = new Guid(StringTable.bj(30712));
    
    public static readonly Guid ComponentId26 = new Guid(StringTable.bj(29912));
    public static readonly Guid ComponentId27 = new Guid(StringTable.bj(31748));
    public static readonly Guid ComponentId28 = new Guid(StringTable.bj(31777));
    public static readonly Guid ComponentId29 = new Guid(StringTable.bj(31859));
    
    public static readonly Guid ComponentId30 = new Guid(StringTable.bj(20705));
    public static readonly Guid ComponentId31 = new Guid(StringTable.bj(24085));
    public static readonly Guid ComponentId32 = new Guid(StringTable.bj(24171));
    public static readonly Guid ComponentId33 = new Guid(StringTable.bj(24314));
    
    public static readonly Guid ComponentId34 = new Guid(StringTable.bj(8586));
    public static readonly Guid ComponentId35 = new Guid(StringTable.bj(8640));
    public static readonly Guid ComponentId36 = new Guid(StringTable.bj(8685));
    public static readonly Guid ComponentId37 = new Guid(StringTable.bj(11786));
    
    public static readonly Guid ComponentId38 = new Guid(StringTable.bj(13996));
    public static readonly Guid ComponentId39 = new Guid(StringTable.bj(14104));
    public static readonly Guid ComponentId40 = new Guid(StringTable.bj(13600));
    public static readonly Guid ComponentId41 = new Guid(StringTable.bj(13734));
    
    public static readonly Guid ComponentId42 = new Guid(StringTable.bj(22287));
    public static readonly Guid ComponentId43 = new Guid(StringTable.bj(22374));
    public static readonly Guid ComponentId44 = new Guid(StringTable.bj(22448));
    public static readonly Guid ComponentId45 = new Guid(StringTable.bj(22469));
    
    public static readonly Guid ComponentId46 = new Guid(StringTable.bj(32206));
    public static readonly Guid ComponentId47 = new Guid(StringTable.bj(31253));
    public static readonly Guid ComponentId48 = new Guid(StringTable.bj(31282));
    public static readonly Guid ComponentId49 = new Guid(StringTable.bj(31327));
    
    public static readonly Guid ComponentId50 = new Guid(StringTable.bj(31334));
    public static readonly Guid ComponentId51 = new Guid(StringTable.bj(31373));
    public static readonly Guid ComponentId52 = new Guid(StringTable.bj(31444));
    public static readonly Guid ComponentId53 = new Guid(StringTable.bj(27598));
    
    public static readonly Guid ComponentId54 = new Guid(StringTable.bj(32036));
    public static readonly Guid ComponentId55 = new Guid(StringTable.bj(32125));
    public static readonly Guid ComponentId56 = new Guid(StringTable.bj(32154));
    public static readonly Guid ComponentId57 = new Guid(StringTable.bj(32167));
    
    public static readonly Guid ComponentId58 = new Guid(StringTable.bj(20520));
    public static readonly Guid ComponentId59 = new Guid(StringTable.bj(20626));
    public static readonly Guid ComponentId60 = new Guid(StringTable.bj(20671));
    public static readonly Guid ComponentId61 = new Guid(StringTable.bj(20676));
    
    public static readonly Guid ComponentId62 = new Guid(StringTable.bj(27627));
    public static readonly Guid ComponentId63 = new Guid(StringTable.bj(26718));
    public static readonly Guid ComponentId64 = new Guid(StringTable.bj(26853));
    public static readonly Guid ComponentId65 = new Guid(StringTable.bj(26882));
    
    public static readonly Guid ComponentId66 = new Guid(StringTable.bj(8398));
    public static readonly Guid ComponentId67 = new Guid(StringTable.bj(8448));
    public static readonly Guid ComponentId68 = new Guid(StringTable.bj(8493));
    public static readonly Guid ComponentId69 = new Guid(StringTable.bj(8557));
    
    public static readonly Guid ComponentId70 = new Guid(StringTable.bj(12909));
    public static readonly Guid ComponentId71 = new Guid(StringTable.bj(13001));
    public static readonly Guid ComponentId72 = new Guid(StringTable.bj(13078));
    public static readonly Guid ComponentId73 = new Guid(StringTable.bj(12382));
    
    public static readonly Guid ComponentId74 = new Guid(StringTable.bj(26927));
    public static readonly Guid ComponentId75 = new Guid(StringTable.bj(26996));
    public static readonly Guid ComponentId76 = new Guid(StringTable.bj(27021));
    public static readonly Guid ComponentId77 = new Guid(StringTable.bj(27050));
    
    public static readonly Guid ComponentId78 = new Guid(StringTable.bj(27127));
    public static readonly Guid ComponentId79 = new Guid(StringTable.bj(22053));
    public static readonly Guid ComponentId80 = new Guid(StringTable.bj(22134));
    public static readonly Guid ComponentId81 = new Guid(StringTable.bj(22040));
    
    public static readonly Guid ComponentId82 = new Guid(StringTable.bj(8207));
    public static readonly Guid ComponentId83 = new Guid(StringTable.bj(8276));
    public static readonly Guid ComponentId84 = new Guid(StringTable.bj(8351));
    public static readonly Guid ComponentId85 = new Guid(StringTable.bj(8353));
    
    public static readonly Guid ComponentId86 = new Guid(StringTable.bj(8947));
    public static readonly Guid ComponentId87 = new Guid(StringTable.bj(8984));
    public static readonly Guid ComponentId88 = new Guid(StringTable.bj(9002));
    public static readonly Guid ComponentId89 = new Guid(StringTable.bj(9153));
    
    public static readonly Guid ComponentId90 = new Guid(StringTable.bj(22163));
    public static readonly Guid ComponentId91 = new Guid(StringTable.bj(22200));
    public static readonly Guid ComponentId92 = new Guid(StringTable.bj(22213));
    public static readonly Guid ComponentId93 = new Guid(StringTable.bj(22242));
    
    /// <summary>
    /// Guid is a value type and these fields are readonly, so callers get copies and cannot change
    /// the stored identifiers.
    /// </summary>
    public static readonly Guid ComponentId94 = new Guid(StringTable.bj(51972));
}
