namespace Privobex.AlreFen.Feeds.Rpm.Metadata;

/// <summary>
/// Numeric RPM header tag identifiers. Values must match the numbers written in package headers, so
/// never renumber them; names here are free to change.
/// </summary>
internal static class RpmTag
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
    public const uint Size = 1009;
    public const uint Vendor = 1011;
    public const uint License = 1014;
    public const uint Packager = 1015;
    public const uint Group = 1016;
    public const uint URL = 1020;
    public const uint Arch = 1022;

    // regular tags
    public const uint SourceRpm = 1044;
    public const uint ArchiveFileSize = 1046;
    public const uint PayloadCompressor = 1125;

    /// <summary>
    /// Provides, Requires, Obsoletes and Conflicts each use three parallel arrays; entry N of
    /// Names, Flags and Versions describe the same dependency, so all three must have equal length.
    /// </summary>
    public const uint ProvideName = 1047;
    public const uint ProvideFlags = 1112;
    public const uint ProvideVersion = 1113;

    public const uint RequireName = 1049;
    /// <summary>
    /// Requires and Conflicts flags carry lower numbers than their names, so tags are not ordered
    /// by group and must not be assumed sequential.
    /// </summary>
    public const uint RequireFlags = 1048;
    public const uint RequireVersion = 1050;

    public const uint ObsoleteName = 1090;
    public const uint ObsoleteFlags = 1114;
    public const uint ObsoleteVersion = 1115;

    public const uint ConflictName = 1054;
    public const uint ConflictFlags = 1053;
    public const uint ConflictVersion = 1055;

    /// <summary>
    /// DirectoryIndexes holds one index per entry of BaseNames into DirectoryNames; a full path is
    /// DirectoryNames[DirectoryIndexes[i]] + BaseNames[i].
    /// </summary>
    public const uint DirIndexes = 1116;
    public const uint BaseNames = 1117;
    public const uint DirNames = 1118;

    public const uint FileFlags = 1037;
    public const uint FileModes = 1030;


    //These three tags contain the information from the %changelog section in the spec file. 
    //Entry N in all three arrays corresponds to the Nth ChangeLog entry in a binary package, 
    //with 0 being the most recent.
    //Removed in rpm 5.0.
    public const uint ChangeLogTime = 1080;
    public const uint ChangeLogName = 1081;
    public const uint ChangeLogText = 1082;
}
