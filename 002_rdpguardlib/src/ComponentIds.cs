/*
 * Builds a fixed set of ninety-four Guid values once, each by passing an integer to StringTable.bj
 * and handing that result to StandInGuid.From. The values are public static readonly fields, so
 * every reader in the assembly shares the same computed Guid and none can reassign it. C# runs
 * these initializers in textual order during type initialization, at or before the first field
 * access, so the first read of any field pays for all the calls. If any call throws, the runtime
 * raises a TypeInitializationException, and later accesses to the class fail as well.
 */
using System;

/// <summary>
/// Being static, the class has no instances, and nothing here gathers the fields into a collection
/// or lookup, so other code reaches each one by its name.
/// </summary>
internal static class ComponentIds
{
    /// <summary>
    /// Only the integer argument decides what a field holds; the field name has no link to it, so
    /// swapping two arguments silently swaps which Guid each name denotes.
    /// </summary>
    public static readonly Guid ComponentId01 = StandInGuid.From(StringTable.bj(30421));
    
    /// <summary>
    /// Blank lines split the fields into groups of one, two or four, but the grouping has no effect
    /// on the compiled class; only the textual order of the initializers matters.
    /// </summary>
    public static readonly Guid ComponentId02 = StandInGuid.From(StringTable.bj(21534));
    public static readonly Guid ComponentId03 = StandInGuid.From(StringTable.bj(21547));
    
    public static readonly Guid ComponentId04 = StandInGuid.From(StringTable.bj(21631));
    public static readonly Guid ComponentId05 = StandInGuid.From(StringTable.bj(21665));
    
    /// <summary>
    /// The last argument in this group, 51925, lies far above the others, which are near 12000, so
    /// nothing here keeps the arguments of neighbouring fields close or ordered.
    /// </summary>
    public static readonly Guid ComponentId06 = StandInGuid.From(StringTable.bj(12009));
    public static readonly Guid ComponentId07 = StandInGuid.From(StringTable.bj(12086));
    public static readonly Guid ComponentId08 = StandInGuid.From(StringTable.bj(12125));
    public static readonly Guid ComponentId09 = StandInGuid.From(StringTable.bj(51925));
    
    /// <summary>
    /// Arguments here rise in step with the field number, from 11858 to 11995, but later groups do
    /// not follow that pattern.
    /// </summary>
    public static readonly Guid ComponentId10 = StandInGuid.From(StringTable.bj(11858));
    public static readonly Guid ComponentId11 = StandInGuid.From(StringTable.bj(11881));
    public static readonly Guid ComponentId12 = StandInGuid.From(StringTable.bj(11966));
    public static readonly Guid ComponentId13 = StandInGuid.From(StringTable.bj(11995));
    
    /// <summary>
    /// The class keeps no count or index of its fields, so adding one beside a lone field like this
    /// needs only a new initializer line.
    /// </summary>
    public static readonly Guid ComponentId14 = StandInGuid.From(StringTable.bj(21796));
    
    public static readonly Guid ComponentId15 = StandInGuid.From(StringTable.bj(21166));
    
    /// <summary>
    /// Here the argument falls from 21478 to 20483 while the field number rises.
    /// </summary>
    public static readonly Guid ComponentId16 = StandInGuid.From(StringTable.bj(21478));
    public static readonly Guid ComponentId17 = StandInGuid.From(StringTable.bj(20483));
    
    public static readonly Guid ComponentId18 = StandInGuid.From(StringTable.bj(13763));
    public static readonly Guid ComponentId19 = StandInGuid.From(StringTable.bj(12830));
    public static readonly Guid ComponentId20 = StandInGuid.From(StringTable.bj(12859));
    public static readonly Guid ComponentId21 = StandInGuid.From(StringTable.bj(12864));
    
    public static readonly Guid ComponentId22 = StandInGuid.From(StringTable.bj(30583));
    public static readonly Guid ComponentId23 = StandInGuid.From(StringTable.bj(29770));
    public static readonly Guid ComponentId24 = StandInGuid.From(StringTable.bj(29741));
    public static readonly Guid ComponentId25 = StandInGuid.From(StringTable.bj(30712));
    
    public static readonly Guid ComponentId26 = StandInGuid.From(StringTable.bj(29912));
    public static readonly Guid ComponentId27 = StandInGuid.From(StringTable.bj(31748));
    public static readonly Guid ComponentId28 = StandInGuid.From(StringTable.bj(31777));
    public static readonly Guid ComponentId29 = StandInGuid.From(StringTable.bj(31859));
    
    public static readonly Guid ComponentId30 = StandInGuid.From(StringTable.bj(20705));
    public static readonly Guid ComponentId31 = StandInGuid.From(StringTable.bj(24085));
    public static readonly Guid ComponentId32 = StandInGuid.From(StringTable.bj(24171));
    public static readonly Guid ComponentId33 = StandInGuid.From(StringTable.bj(24314));
    
    /// <summary>
    /// No code here compares the resulting Guids, so whether they are distinct depends on what
    /// StringTable.bj and StandInGuid.From return for each argument.
    /// </summary>
    public static readonly Guid ComponentId34 = StandInGuid.From(StringTable.bj(8586));
    public static readonly Guid ComponentId35 = StandInGuid.From(StringTable.bj(8640));
    public static readonly Guid ComponentId36 = StandInGuid.From(StringTable.bj(8685));
    public static readonly Guid ComponentId37 = StandInGuid.From(StringTable.bj(11786));
    
    /// <summary>
    /// Arguments here run 13996 and 14104, then drop to 13600 and 13734.
    /// </summary>
    public static readonly Guid ComponentId38 = StandInGuid.From(StringTable.bj(13996));
    public static readonly Guid ComponentId39 = StandInGuid.From(StringTable.bj(14104));
    public static readonly Guid ComponentId40 = StandInGuid.From(StringTable.bj(13600));
    public static readonly Guid ComponentId41 = StandInGuid.From(StringTable.bj(13734));
    
    public static readonly Guid ComponentId42 = StandInGuid.From(StringTable.bj(22287));
    public static readonly Guid ComponentId43 = StandInGuid.From(StringTable.bj(22374));
    public static readonly Guid ComponentId44 = StandInGuid.From(StringTable.bj(22448));
    public static readonly Guid ComponentId45 = StandInGuid.From(StringTable.bj(22469));
    
    public static readonly Guid ComponentId46 = StandInGuid.From(StringTable.bj(32206));
    public static readonly Guid ComponentId47 = StandInGuid.From(StringTable.bj(31253));
    public static readonly Guid ComponentId48 = StandInGuid.From(StringTable.bj(31282));
    public static readonly Guid ComponentId49 = StandInGuid.From(StringTable.bj(31327));
    
    /// <summary>
    /// Each initializer is a separate expression. If one of them throws, for example ComponentId50,
    /// type initialization stops there and no later field in the file is assigned.
    /// </summary>
    public static readonly Guid ComponentId50 = StandInGuid.From(StringTable.bj(31334));
    public static readonly Guid ComponentId51 = StandInGuid.From(StringTable.bj(31373));
    public static readonly Guid ComponentId52 = StandInGuid.From(StringTable.bj(31444));
    public static readonly Guid ComponentId53 = StandInGuid.From(StringTable.bj(27598));
    
    public static readonly Guid ComponentId54 = StandInGuid.From(StringTable.bj(32036));
    public static readonly Guid ComponentId55 = StandInGuid.From(StringTable.bj(32125));
    public static readonly Guid ComponentId56 = StandInGuid.From(StringTable.bj(32154));
    public static readonly Guid ComponentId57 = StandInGuid.From(StringTable.bj(32167));
    
    /// <summary>
    /// Guid is a value type, so each read gives the caller its own copy, and comparisons against
    /// these fields use Guid value equality, not reference identity.
    /// </summary>
    public static readonly Guid ComponentId58 = StandInGuid.From(StringTable.bj(20520));
    public static readonly Guid ComponentId59 = StandInGuid.From(StringTable.bj(20626));
    public static readonly Guid ComponentId60 = StandInGuid.From(StringTable.bj(20671));
    public static readonly Guid ComponentId61 = StandInGuid.From(StringTable.bj(20676));
    
    public static readonly Guid ComponentId62 = StandInGuid.From(StringTable.bj(27627));
    public static readonly Guid ComponentId63 = StandInGuid.From(StringTable.bj(26718));
    public static readonly Guid ComponentId64 = StandInGuid.From(StringTable.bj(26853));
    public static readonly Guid ComponentId65 = StandInGuid.From(StringTable.bj(26882));
    
    /// <summary>
    /// The fields are public, but the class is internal, so code in the same assembly can read them
    /// and code outside it cannot.
    /// </summary>
    public static readonly Guid ComponentId66 = StandInGuid.From(StringTable.bj(8398));
    public static readonly Guid ComponentId67 = StandInGuid.From(StringTable.bj(8448));
    public static readonly Guid ComponentId68 = StandInGuid.From(StringTable.bj(8493));
    public static readonly Guid ComponentId69 = StandInGuid.From(StringTable.bj(8557));
    
    public static readonly Guid ComponentId70 = StandInGuid.From(StringTable.bj(12909));
    public static readonly Guid ComponentId71 = StandInGuid.From(StringTable.bj(13001));
    public static readonly Guid ComponentId72 = StandInGuid.From(StringTable.bj(13078));
    public static readonly Guid ComponentId73 = StandInGuid.From(StringTable.bj(12382));
    
    public static readonly Guid ComponentId74 = StandInGuid.From(StringTable.bj(26927));
    public static readonly Guid ComponentId75 = StandInGuid.From(StringTable.bj(26996));
    public static readonly Guid ComponentId76 = StandInGuid.From(StringTable.bj(27021));
    public static readonly Guid ComponentId77 = StandInGuid.From(StringTable.bj(27050));
    
    public static readonly Guid ComponentId78 = StandInGuid.From(StringTable.bj(27127));
    public static readonly Guid ComponentId79 = StandInGuid.From(StringTable.bj(22053));
    public static readonly Guid ComponentId80 = StandInGuid.From(StringTable.bj(22134));
    public static readonly Guid ComponentId81 = StandInGuid.From(StringTable.bj(22040));
    
    /// <summary>
    /// The smallest argument in the file, 8207, is in this group; the arguments range from it up to
    /// 51972 in the last field.
    /// </summary>
    public static readonly Guid ComponentId82 = StandInGuid.From(StringTable.bj(8207));
    public static readonly Guid ComponentId83 = StandInGuid.From(StringTable.bj(8276));
    public static readonly Guid ComponentId84 = StandInGuid.From(StringTable.bj(8351));
    public static readonly Guid ComponentId85 = StandInGuid.From(StringTable.bj(8353));
    
    public static readonly Guid ComponentId86 = StandInGuid.From(StringTable.bj(8947));
    public static readonly Guid ComponentId87 = StandInGuid.From(StringTable.bj(8984));
    public static readonly Guid ComponentId88 = StandInGuid.From(StringTable.bj(9002));
    public static readonly Guid ComponentId89 = StandInGuid.From(StringTable.bj(9153));
    
    public static readonly Guid ComponentId90 = StandInGuid.From(StringTable.bj(22163));
    public static readonly Guid ComponentId91 = StandInGuid.From(StringTable.bj(22200));
    public static readonly Guid ComponentId92 = StandInGuid.From(StringTable.bj(22213));
    public static readonly Guid ComponentId93 = StandInGuid.From(StringTable.bj(22242));
    
    /// <summary>
    /// ComponentId94 is initialized last, so its StringTable.bj call is the final one made when the
    /// class is first used.
    /// </summary>
    public static readonly Guid ComponentId94 = StandInGuid.From(StringTable.bj(51972));
}
