using System.Data.SQLite;

namespace Privobex.AlreFen.Feeds.Docker.BlobScanner;

/// <summary>
/// Scans blobs, looking for embedded rpm files.
/// </summary>
internal sealed class RpmSqliteScanner : RpmScanner
{
    public override string IndexTypeDisplayName => "RPM (sqlite)";
    public override bool IsMaybePackageIndexFile(string name) => name.EndsWith("/rpmdb.sqlite");

    protected override IEnumerable<ReadOnlyMemory<byte>> ReadRpmIndexes(Stream source)
    {
        // Having to copy the source and open it as a file is gross. It'd be easier if:
        //   1. SQLite could actually open a readonly stream (it tries to open a writer).
        //   2. It were possible to read from a seekable Stream, as though it were a file.

        var path = Path.GetTempFileName();
        // DeleteOnClose removes the copy when the stream is disposed, and Share.Read lets SQLite
        // open the same path while it is still held here.
        using (var tempFile = new FileStream(path, new FileStreamOptions { Access = FileAccess.ReadWrite, Mode = FileMode.Create, Options = FileOptions.DeleteOnClose, Share = FileShare.Read }))
        {
            source.CopyTo(tempFile);
            // Flushing makes sure the copied bytes are on disk before SQLite reads the file.
            tempFile.Flush();

            using var connection = new SQLiteConnection(
                new SQLiteConnectionStringBuilder
                {
                    DataSource = path,
                    ReadOnly = true,
                }.ConnectionString,
                path.StartsWith('\\')
            );
            connection.Open();

            using var command = new SQLiteCommand("SELECT blob FROM Packages", connection);
            using var reader = command.ExecuteReader();
            // This is an iterator, so the temp file and connection stay open until the caller
            // finishes or disposes the enumeration.
            while (reader.Read())
            {
                // Rows with a NULL blob are skipped.
                if (!reader.IsDBNull(0))
                {
                    var buffer = (byte[])reader.GetValue(0);
                    yield return buffer;
                }
            }
        }
    }
}
