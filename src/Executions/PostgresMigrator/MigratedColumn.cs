/*
 * Describes a column to copy from SQL Server by name, optionally lowercased on the way.
 * ExplicitDefinitions lists the columns for four tables; MigrateToPostgresExecution looks tables
 * up here by exact name and uses an empty list for the rest. The implicit conversion from string
 * lets most entries be plain names, and only entries needing lowercasing use the constructor.
 * GetEscapedSqlServerName renders a column as a T-SQL select-list item.
 */
using System.Collections.Frozen;
using System.Collections.Immutable;

namespace Privobex.AlreFen.Executions.PostgresMigrator;

public sealed class MigratedColumn(string name, bool toLower = false)
{
    /// <summary>
    /// Built once and frozen, so it is read-only after type initialization. Keys use the default
    /// case-sensitive comparer, so a table name must match exactly to be found.
    /// </summary>
    public static readonly FrozenDictionary<string, ImmutableArray<MigratedColumn>> ExplicitDefinitions = new Dictionary<string, ImmutableArray<MigratedColumn>>
    {
        { "PackageNameIds", ["PackageName_Id", new("PackageType_Name", true), "PackageGroup_Name", "Package_Name"] },
        { "AssetItems", [
            "AssetItem_Id",
            "Feed_Id",
            "Parent_AssetItem_Id",
            "AssetItem_Name",
            "AssetItem_Size",
            "ContentType_Text",
            "SHA1Hash_Bytes",
            "Download_Count",
            "LastDownloaded_Date",
            "Modified_Date",
            "Created_Date",
            "Directory_Indicator",
            "MD5Hash_Bytes",
            "SHA256Hash_Bytes",
            "SHA512Hash_Bytes",
            "Deleted_Date",
            "CreatedBy_User_Name",
            "ModifiedBy_User_Name",
            "CacheConfiguration_XML"
        ] },
        { "Feeds", [
            "Feed_Id",
            "Feed_Name",
            "Feed_Description",
            "Active_Indicator",
            "Cache_Connectors_Indicator",
            "DropPath_Text",
            "FeedPathOverride_Text",
            "FeedType_Name",
            "PackageStoreConfiguration_Xml",
            "LastSync_Date",
            "FeedConfiguration_Xml",
            "ReplicationConfiguration_Xml",
            "FeedState_Number",
            "FeedGroup_Id",
            "LastPackageUpdate_Date",
            "LastPolicyUpdate_Date",
            "AllowNoncompliant_Indicator"
        ] },
        { "Connectors", [
            "Connector_Id",
            "Connector_Name",
            "Connector_Url",
            "FeedType_Name",
            "ConnectorConfiguration_Xml"
        ] }
    }.ToFrozenDictionary();

    public static implicit operator MigratedColumn(string name)
    {
        return new MigratedColumn(name);
    }

    public string Name { get; } = name;

    public bool ToLower { get; } = toLower;

    /// <summary>
    /// Wraps the name in SQL Server brackets. With ToLower it uses the T-SQL alias form, so the
    /// result column keeps its name but holds the lowercased value. For example, PackageType_Name
    /// becomes "[PackageType_Name] = LOWER([PackageType_Name])".
    /// </summary>
    public string GetEscapedSqlServerName()
    {
        var escapedName = $"[{Name}]";
        if (ToLower)
        {
            escapedName += $" = LOWER({escapedName})";
        }

        return escapedName;
    }
}
