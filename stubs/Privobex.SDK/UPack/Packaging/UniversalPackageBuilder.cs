// Stand-in for the maker's SDK: Privobex.UPack.Packaging.UniversalPackageBuilder, writes a .upack file (written from its callers in src/).
using System.IO.Compression;

namespace Privobex.UPack.Packaging;

/// <summary>
/// Writes a universal package: a zip archive with upack.json at its root and the content under package/.
/// The archive is completed when the builder is disposed.
/// </summary>
public sealed class UniversalPackageBuilder : IDisposable
{
    private readonly ZipArchive zip;

    public UniversalPackageBuilder(Stream stream, UniversalPackageMetadata metadata, bool leaveOpen = false)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(metadata);
        this.zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen);
        using var upackJson = this.zip.CreateEntry("upack.json").Open();
        metadata.WriteTo(upackJson);
    }

    public void AddEmptyDirectory(string path) => this.zip.CreateEntry(ContentPath(path).TrimEnd('/') + "/");

    public async Task AddFileAsync(Stream source, string path, DateTimeOffset timestamp, CancellationToken cancellationToken = default)
    {
        var entry = this.zip.CreateEntry(ContentPath(path), CompressionLevel.Optimal);
        entry.LastWriteTime = timestamp;
        using var target = entry.Open();
        await source.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
    }

    public void Dispose() => this.zip.Dispose();

    private static string ContentPath(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        return "package/" + path.Replace('\\', '/').TrimStart('/');
    }
}
