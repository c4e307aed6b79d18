using System.Data.SQLite;

#nullable enable

namespace Privobex.AlreFen.Feeds;

// The opening half of CachedIndexFileMan<TConnector, TFile>.
public sealed partial class CachedIndexFileMan<TConnector, TFile>
{
    /// <summary>
    /// Opens the connector's index file, creating it with the file type's schema when it does not exist. A file
    /// of another schema version is upgraded when the file type can do so; otherwise it is only a cache and is
    /// created anew. The returned file owns the connection and must be disposed.
    /// </summary>
    public TFile OpenIndexFile()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(this.IndexFilePath)!);

        var conn = Open(this.IndexFilePath, out bool created);
        try
        {
            var (config, schemaVersion) = ReadConfig(conn);
            if (!created && schemaVersion != TFile.CurrentSchemaVersion)
            {
                if (schemaVersion > TFile.CurrentSchemaVersion || !TFile.TryUpgrade(conn, config!, schemaVersion))
                {
                    conn.Dispose();
                    SQLiteConnection.ClearAllPools();
                    File.Delete(this.IndexFilePath);
                    conn = Open(this.IndexFilePath, out _);
                }

                (config, _) = ReadConfig(conn);
            }

            return TFile.Attach(conn, config!, this.Connector);
        }
        catch
        {
            conn.Dispose();
            throw;
        }
    }

    private static SQLiteConnection Open(string path, out bool created)
    {
        created = !File.Exists(path);

        var conn = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = path }.ConnectionString);
        conn.Open();

        if (created)
        {
            using var command = new SQLiteCommand(CreateOtherData + "\n" + TFile.InitializeScript, conn);
            command.Parameters.AddWithValue("@Schema_Version", TFile.CurrentSchemaVersion.ToString());
            command.ExecuteNonQuery();
        }

        return conn;
    }
}
