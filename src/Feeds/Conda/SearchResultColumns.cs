/*
 * Column positions for a search row that joins both layouts. Positions 0 to 18 repeat
 * ConnectorRepoDataColumns exactly, and 19 to 29 hold a subset of the channel columns. The
 * repodata icon hash at 17 is named RepoDataIcon_Hash here because Icon_Hash means the channel
 * column at 25.
 */
namespace Privobex.AlreFen.Feeds.Conda;

internal static class SearchResultColumns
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
    public const int RepoDataIcon_Hash = 17;
    public const int Constraints_Json = 18;
    /// <summary>
    /// Channel columns start here. Flags_Value is 1 in ConnectorChannelDataColumns and 19 here, an
    /// offset of 18 that holds through Icon_Url (8 to 26). The channel License_Text is then
    /// skipped, so RunExports_Json, SourceGitUrl_Text and SourceUrl_Text use an offset of 17 (10 to
    /// 27, 11 to 28, 12 to 29).
    /// </summary>
    public const int Flags_Value = 19;
    public const int Description_Text = 20;
    public const int DevUrl_Text = 21;
    public const int DocSourceUrl_Text = 22;
    public const int DocUrl_Text = 23;
    public const int Home_Text = 24;
    public const int Icon_Hash = 25;
    public const int Icon_Url = 26;
    public const int RunExports_Json = 27;
    public const int SourceGitUrl_Text = 28;
    public const int SourceUrl_Text = 29;
}
