namespace Privobex.AlreFen.Feeds.Rpm.Metadata;

/// <summary>
/// Numeric RPM header tag identifiers. Values must match the numbers written in package headers, so
/// never renumber them; names here are free to change.
/// </summary>
internal static class Tags
{
    // immutable tags
    public const uint Name = 1000;
    public const uint Version = 1001;
    public const uint Release = 1002;
    public const uint Epoch = 1003;
    public const uint Summary = 1004;
    public const uint Description = 1005;
    public const uint BuildTime = 1006;
    public const uint BuildHost = 1007;
    public const uint InstalledSize = 1009;
    public const uint Vendor = 1011;
    public const uint Copyright = 1014;
    public const uint Packager = 1015;
    public const uint Group = 1016;
    public const uint Url = 1020;
    public const uint Architecture = 1022;

    // regular tags
    public const uint SourceRpm = 1044;
    public const uint ArchiveSize = 1046;
    public const uint Compressor = 1125;

    /// <summary>
    /// Provides, Requires, Obsoletes and Conflicts each use three parallel arrays; entry N of
    /// Names, Flags and Versions describe the same dependency, so all three must have equal length.
    /// </summary>
    public const uint Provides_Names = 1047;
    public const uint Provides_Flags = 1112;
    public const uint Provides_Versions = 1113;

    public const uint Requires_Names = 1049;
    /// <summary>
    /// Requires and Conflicts flags carry lower numbers than their names, so tags are not ordered
    /// by group and must not be assumed sequential.
    /// </summary>
    public const uint Requires_Flags = 1048;
    public const uint Requires_Versions = 1050;

    public const uint Obsoletes_Names = 1090;
    public const uint Obsoletes_Flags = 1114;
    public const uint Obsoletes_Versions = 1115;

    public const uint Conflicts_Names = 1054;
    public const uint Conflicts_Flags = 1053;
    public const uint Conflicts_Versions = 1055;

    /// <summary>
    /// DirectoryIndexes holds one index per entry of BaseNames into DirectoryNames; a full path is
    /// DirectoryNames[DirectoryIndexes[i]] + BaseNames[i].
    /// </summary>
    public const uint DirectoryIndexes = 1116;
    public const uint BaseNames = 1117;
    public const uint DirectoryNames = 1118;

    public const uint FileFlags = 1037;
    public const uint FileModes = 1030;


    //These three tags contain the information from the %changelog section in the spec file. 
    //Entry N in all three arrays corresponds to the Nth ChangeLog entry in a binary package, 
    //with 0 being the most recent.
    //Removed in rpm 5.0.
    public const uint ChangeLog_Times = 1080;
    public const uint ChangeLog_Authors = 1081;
    public const uint ChangeLog_Texts = 1082;
}
