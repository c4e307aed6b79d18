using System.Data.SQLite;

#nullable enable

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Creates and opens cached index files for remote feed connectors.
/// </summary>
/// <typeparam name="TConnector">Connector type.</typeparam>
/// <typeparam name="TFile">Index file type.</typeparam>
public sealed partial class CachedIndexFileMan<TConnector, TFile>
    where TConnector : Connector, ILocalIndexFileConnector
    where TFile : CachedIndexFile, ICachedIndexFile<TFile, TConnector>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CachedIndexFileMan{TConnector, TFile}"/> class.
    /// </summary>
    /// <param name="connector">Connector instance.</param>
    public CachedIndexFileMan(TConnector connector)
    {
        this.Connector = connector;
        this.IndexFilePath = CachedIndexFileMan.GetIndexFilePath(connector.ConnectorId);
    }

    /// <summary>
    /// Gets the connector instance.
    /// </summary>
    public TConnector Connector { get; }

    /// <summary>
    /// Gets the path to the index file.
    /// </summary>
    public string IndexFilePath { get; }

    private static (Dictionary<string, string?> config, int schemaVersion) ReadConfig(SQLiteConnection conn)
    {
        const string getConfigData = "SELECT Key_Name, Value_Text FROM OtherData";

        using var command = new SQLiteCommand(getConfigData, conn);
        using var reader = command.ExecuteReader();
        var config = new Dictionary<string, string?>();

        while (reader.Read())
        {
            var key = reader.GetString(0);
            // A NULL Value_Text is kept as a null entry, so the key still appears in the
            // dictionary.
            var value = reader.IsDBNull(1) ? null : reader.GetString(1);
            config[key] = value;
        }

        // If the key is missing or not an integer, the schema version defaults to 1. For example,
        // "3" yields 3, while an absent or "abc" value yields 1.
        int schemaVersion = config.TryGetValue("SchemaVersion", out var schemaVer) && int.TryParse(schemaVer, out var v) ? v : 1;
        return (config, schemaVersion);
    }

    /// <summary>
    /// A new file stores its schema version as a row in OtherData, which ReadConfig reads back
    /// later.
    /// </summary>
    private const string CreateOtherData =
        "CREATE TABLE OtherData\n"
        + "(\n"
        + "    Key_Name TEXT PRIMARY KEY NOT NULL,\n"
        + "    Value_Text TEXT\n"
        + ");\n"
        + "\n"
        + "INSERT INTO OtherData (Key_Name, Value_Text) VALUES ('SchemaVersion', @Schema_Version);";
}
