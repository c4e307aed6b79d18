/*
 * Reads npm package metadata into a manifest of id, version and package.json data, either from a
 * gzipped tar package or from a stored data row. From a package, it takes the first
 * "<dir>/package.json" entry, keeps only the first of each duplicate top-level property, and adds
 * the first README.md text as "readme". It then serializes the result into bytes that are both
 * returned and reparsed, so stored bytes and manifest data agree. Repackage copies a package entry
 * by entry, rewrites the version in package.json and appends a history entry produced by the
 * caller's callback.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Tar;
using Privobex.IO;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Npm;

public sealed partial class NpmPackageManifest : IPackageManifest<NpmPackageManifest>
{
    /// <summary>
    /// Relaxed escaping writes non-ASCII and HTML-sensitive characters as they are in the
    /// serialized manifest bytes.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    private NpmPackageManifest(NpmPackageId name, PackageVersion<SemanticVersion2> version, JsonElement data)
    {
        this.Name = name;
        this.Version = version;
        this.Data = data;
    }

    public NpmPackageId Name { get; }
    public PackageVersion<SemanticVersion2> Version { get; }

    /// <summary>
    /// The package URL combines the npm feed type, the bare name, the scope and the normalized
    /// version string.
    /// </summary>
    public PackageVersionId PUrl => new(
        new PackageNameId(
            FeedType.Npm,
            this.Name.Name,
            this.Name.Scope
        ),
        this.Version.ToNormalizedUniqueString(),
        default
    );

    public PackageLicenseDeclaration LicenseDeclaration => INpmPackage.GetLicenseDeclaration(this.Data);

    internal JsonElement Data { get; }

    internal static Stream Repackage(Stream stream, string newVersion, Action<Stream> updateHistory)
    {
        // The caller receives and owns this buffer. It is disposed here only when repackaging
        // fails.
        var buffer = new TemporaryStream();
        try
        {
            // leaveOpen keeps the buffer alive after the writer is disposed, which flushes the
            // gzip trailer before the buffer is rewound. It also leaves the input stream to its
            // caller.
            using (var writer = new TarOutputStream(new GZipStream(buffer, System.IO.Compression.CompressionLevel.Optimal, leaveOpen: true), PrivobexLib.UTF8Encoding))
            using (var reader = new TarInputStream(new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true), PrivobexLib.UTF8Encoding) { IsStreamOwner = false })
            {
                // Only the first matching package.json is rewritten; any later match is copied
                // unchanged.
                bool packageJsonUpdated = false;

                var entry = reader.GetNextEntry();
                // Stays empty when the package has no earlier history entry, and the callback then
                // starts from nothing.
                using var history = new TemporaryStream();

                while (entry != null)
                {
                    if (!packageJsonUpdated && PackageJsonRegex().IsMatch(entry.Name))
                    {
                        var packageJson = NpmPackageManifest.ParseObjectWithDuplicateProperties(reader);
                        packageJson["version"] = newVersion;
                        packageJsonUpdated = true;

                        using var metadataStream = new TemporaryStream();
                        using (var writer2 = new Utf8JsonWriter(metadataStream, new JsonWriterOptions { Indented = true }))
                        {
                            packageJson.WriteTo(writer2);
                        }
                        metadataStream.Position = 0;

                        // A new header with the rewritten length is needed, because the indented
                        // JSON differs in size from the original entry.
                        var tarHeader = Clone(entry.TarHeader, metadataStream.Length);
                        writer.PutNextEntry(new TarEntry(tarHeader));
                        metadataStream.CopyTo(writer);
                    }
                    else if (entry.Name == ".alrefenRepackageHistory.json")
                    {
                        reader.CopyEntryContents(history);
                        history.Position = 0;
                    }
                    else
                    {
                        var tarHeader = Clone(entry.TarHeader, entry.Size);
                        writer.PutNextEntry(new TarEntry(tarHeader));
                        reader.CopyEntryContents(writer);
                    }

                    writer.CloseEntry();
                    entry = reader.GetNextEntry();
                }

                // The callback receives the captured history and may append to it. It is then
                // rewound and written as the final entry with octal mode 664, which is 436 in
                // decimal.
                updateHistory(history);
                history.Position = 0;
                writer.PutNextEntry(new TarEntry(new TarHeader() { Name = ".alrefenRepackageHistory.json", Mode = Convert.ToInt32("664", 8), Size = history.Length }));
                history.CopyTo(writer);
            }

            buffer.Position = 0;
            return buffer;
        }
        catch
        {
            buffer.Dispose();
            throw;
        }
    }

    static (NpmPackageManifest, byte[]) IPackageManifest<NpmPackageManifest>.ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        // The gzip stream leaves packageStream open, and IsStreamOwner is false, so disposing the
        // tar reader leaves the caller's stream usable.
        using var gzip = new GZipStream(packageStream, CompressionMode.Decompress, leaveOpen: true);
        using var tar = new TarInputStream(gzip, PrivobexLib.UTF8Encoding);
        tar.IsStreamOwner = false;

        JsonObject? packageJson = null;
        string? readmeText = null;

        TarEntry? entry;
        while ((entry = tar.GetNextEntry()) != null)
        {
            if (packageJson == null && PackageJsonRegex().IsMatch(entry.Name))
            {
                packageJson = NpmPackageManifest.ParseObjectWithDuplicateProperties(tar);
            }
            else if (readmeText == null && ReadmeRegex().IsMatch(entry.Name))
            {
                // leaveOpen keeps the tar stream readable after this reader is disposed. The true
                // flag lets a byte order mark override UTF-8.
                using var stream = new StreamReader(tar, PrivobexLib.UTF8Encoding, true, -1, leaveOpen: true);
                readmeText = stream.ReadToEnd();
            }

            // Stops reading entries once both files are found.
            if (packageJson != null && readmeText != null)
                break;
        }

        if (packageJson == null)
            throw new InvalidPackageException("Not a valid npm package: missing package.json file.");

        // TryAdd keeps any readme property that package.json already has.
        if (readmeText != null)
            packageJson.TryAdd("readme", JsonValue.Create(readmeText));

        byte[] packageJsonBytes = JsonSerializer.SerializeToUtf8Bytes(packageJson, NpmPackageManifest.JsonOptions);
        using var document = JsonDocument.Parse(packageJsonBytes);

        // A missing property throws from GetProperty. A null or empty value reaches the
        // InvalidPackageException checks below.
        string? name = document.RootElement.GetProperty("name").GetString();
        string? version = document.RootElement.GetProperty("version").GetString();
        if (string.IsNullOrEmpty(name))
            throw new InvalidPackageException("package.json is missing name property");
        if (string.IsNullOrEmpty(version))
            throw new InvalidPackageException("package.json is missing version property");

        return (
            new NpmPackageManifest(
                NpmPackageId.Parse(name),
                PackageVersion<SemanticVersion2>.Parse(version),
                document.RootElement.Clone()
            ),
            packageJsonBytes
        );
    }

    static NpmPackageManifest IPackageManifest<NpmPackageManifest>.ReadMetadataFromDataRow(IPackageVersionTable row)
    {
        ArgumentNullException.ThrowIfNull(row);
        if (row.Manifest_Bytes == null || row.Manifest_Bytes.Length < 1)
            throw new InvalidPackageException("Package data row has no manifest bytes.");

        // A leading 'Z' marks deflate-compressed JSON starting at the second byte; otherwise the
        // bytes are parsed as plain JSON.
        using var document = (row.Manifest_Bytes[0] == 'Z')
            ? JsonDocument.Parse(new DeflateStream(new Privobex.IO.ReadOnlyMemoryStream(row.Manifest_Bytes.AsMemory(1)), CompressionMode.Decompress))
            : JsonDocument.Parse(row.Manifest_Bytes);

        return new NpmPackageManifest(
            new NpmPackageId(row.Package_Name, row.PackageGroup_Name),
            PackageVersion<SemanticVersion2>.Parse(row.Package_Version),
            document.RootElement.Clone()
        );
    }
    bool IPackageManifest.TryGetProperty(string name, [MaybeNullWhen(false)] out object? value) => INpmPackage.TryGetProperty(this.Data, name, out value);

    /// <summary>
    /// Only top-level duplicates are dropped; nested objects are written as they are. A root that
    /// is not an object throws from EnumerateObject.
    /// </summary>
    private static JsonObject ParseObjectWithDuplicateProperties(Stream stream)
    {
        using var document = JsonDocument.Parse(stream);
        using var dest = new MemoryStream();

        // npmjs.org can have duplicate package.json properties in scenarios like a property with a single
        // value vs a property with an object checksum (as an example)...since the value will ultimately be
        // cast into a dictionary, we can ignore subsequent duplicate property instances
        var addedNames = new HashSet<string>();
        using (var writer = new Utf8JsonWriter(dest))
        {
            writer.WriteStartObject();
            foreach (var prop in document.RootElement.EnumerateObject())
            {
                // Add returns false for a repeated name, so the first occurrence wins.
                if (addedNames.Add(prop.Name))
                {
                    prop.WriteTo(writer);
                }
            }
            writer.WriteEndObject();
        }

        dest.Position = 0;
        return (JsonObject)JsonNode.Parse(dest)!;
    }

    /// <summary>
    /// Copies every header field but replaces Size with the given length.
    /// </summary>
    private static TarHeader Clone(TarHeader h, long size) => new()
    {
        DevMajor = h.DevMajor,
        DevMinor = h.DevMinor,
        GroupId = h.GroupId,
        GroupName = h.GroupName,
        LinkName = h.LinkName,
        Magic = h.Magic,
        Mode = h.Mode,
        ModTime = h.ModTime,
        Name = h.Name,
        Size = size,
        TypeFlag = h.TypeFlag,
        UserId = h.UserId,
        UserName = h.UserName,
        Version = h.Version
    };

    /// <summary>
    /// Matches package.json exactly one directory deep and case-sensitively: "package/package.json"
    /// matches, but "package.json" and "package/lib/package.json" do not.
    /// </summary>
    [GeneratedRegex(@"^[^/]+/package\.json$")]
    private static partial Regex PackageJsonRegex();
    /// <summary>
    /// Case-insensitive, so "package/readme.MD" matches.
    /// </summary>
    [GeneratedRegex(@"^[^/]+/README\.md$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReadmeRegex();
}
