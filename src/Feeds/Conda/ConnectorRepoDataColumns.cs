/*
 * Column positions 0 to 18 for repodata rows read through a connector. They cover subdir, version,
 * build, archive type, hashes, size, timestamp, and the JSON text for dependencies and
 * constraints.
 */
namespace Privobex.AlreFen.Feeds.Conda;

internal static class ConnectorRepoDataColumns
{
    public const int Package_Name = 0;
    public const int Subdir_Name = 1;
    public const int Version_Text = 2;
    public const int Build_Text = 3;
    public const int ArchiveType_Code = 4;
    public const int Build_Number = 5;
    public const int License_Text = 6;
    public const int LicenseFamily_Text = 7;
    public const int MD5_Hash = 8;
    public const int SHA256_Hash = 9;
    public const int Package_Size = 10;
    public const int Timestamp_Value = 11;
    public const int Dependencies_Json = 12;
    public const int AppEntry_Text = 13;
    public const int AppType_Text = 14;
    public const int Type_Text = 15;
    public const int Summary_Text = 16;
    public const int Icon_Hash = 17;
    public const int Constraints_Json = 18;
}
