/*
 * Fixed column positions for channel data read through a connector, numbered from 0 to 16 without
 * gaps. Each value must match where that column sits in a row.
 */
namespace Privobex.AlreFen.Feeds.Conda;

internal static class ConnectorChannelDataColumns
{
    public const int Package_Name = 0;
    public const int Flags_Value = 1;
    public const int Description_Text = 2;
    public const int DevUrl_Text = 3;
    public const int DocSourceUrl_Text = 4;
    public const int DocUrl_Text = 5;
    public const int Home_Text = 6;
    public const int Icon_Hash = 7;
    public const int Icon_Url = 8;
    public const int License_Text = 9;
    public const int RunExports_Json = 10;
    public const int SourceGitUrl_Text = 11;
    public const int SourceUrl_Text = 12;
    public const int Summary_Text = 13;
    public const int Timestamp_Value = 14;
    public const int Version_Text = 15;
    public const int Subdirs_Csv = 16;
}
