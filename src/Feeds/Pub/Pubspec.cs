/*
 * Parses and exposes a pub package manifest. The pubspec.yaml is found inside the .tar.gz archive,
 * deserialized as YAML, reserialized as JSON, and the JSON bytes are returned together with the
 * parsed object so they can be stored. Stored bytes are later parsed back through the same JSON
 * path, so both entry points end in the constructor, which requires string name and version
 * properties. All other properties are read lazily from the kept JSON root, and absent or wrongly
 * typed values become null or are skipped rather than failing.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;
using ICSharpCode.SharpZipLib.Tar;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;
using YamlDotNet.Serialization;

namespace Privobex.AlreFen.Feeds.Pub;

public sealed class Pubspec : IPackageManifest<Pubspec>
{
    private readonly JsonElement root;

    public Pubspec(JsonElement root)
    {
        // Throws InvalidPackageException when the property is missing or is not a JSON string, so
        // a package without a string name or version is rejected at construction.
        static string prop(JsonElement element, string name)
        {
            if (!element.TryGetProperty(name, out var val))
                throw new InvalidPackageException("Missing required property: " + name);
            if (val.ValueKind != JsonValueKind.String)
                throw new InvalidPackageException("Expected string for property: " + name);

            return val.GetString()!;
        }

        this.root = root;
        // The JSON keys are the lower-cased property names, "name" and "version".
        this.Name = prop(root, nameof(this.Name).ToLower());
        this.Version = prop(root, nameof(this.Version).ToLower());
    }

    public string Name { get; }
    public string Version { get; }
    /// <summary>
    /// Description falls back to an empty string, while Homepage and Repository return null when
    /// absent or not a string.
    /// </summary>
    public string Description => this.GetProperty(nameof(this.Description).ToLower()) ?? string.Empty;
    public string? Homepage => this.GetProperty(nameof(this.Homepage).ToLower());
    public string? Repository => this.GetProperty(nameof(this.Repository).ToLower());
    public IEnumerable<KeyValuePair<string, string>> Dependencies
    {
        get
        {
            // Only string-valued entries are returned; for {"http": "^1.0.0", "flutter": {"sdk":
            // "flutter"}} just http is yielded, and a missing or non-object dependencies key
            // yields nothing.
            if (this.root.TryGetProperty(nameof(this.Dependencies).ToLower(), out var dependencies) && dependencies.ValueKind == JsonValueKind.Object)
            {
                foreach (var dependency in dependencies.EnumerateObject())
                {
                    if (dependency.Value.ValueKind == JsonValueKind.String)
                        yield return new(dependency.Name, dependency.Value.GetString()!);
                }
            }
        }
    }

    private string? GetProperty(string name)
    {
        if (!this.root.TryGetProperty(name, out var val) || val.ValueKind != JsonValueKind.String)
            return null;

        return val.GetString();
    }

    public PackageVersionId PUrl => new(new PackageNameId("pub", this.Name), this.Version);
    /// <summary>
    /// The license is always declared as a file named LICENSE in the package.
    /// </summary>
    PackageLicenseDeclaration IPackageManifest.LicenseDeclaration => new PackageLicenseDeclaration.File("LICENSE");

    public static (Pubspec, byte[]) ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        // The GZip stream is opened with leaveOpen set, so the caller's package stream stays open
        // after parsing.
        using var gzip = new GZipStream(packageStream, CompressionMode.Decompress, true);
        using var tar = new TarInputStream(gzip, PrivobexLib.UTF8Encoding);

        TarEntry? entry;
        while ((entry = tar.GetNextEntry()) != null)
        {
            // The match is exact and case-sensitive, so only a top-level pubspec.yaml counts.
            if (entry.Name == "pubspec.yaml")
            {
                // The reader also leaves the tar stream open, and it reads only the current
                // entry's bytes.
                using var reader = new StreamReader(tar, PrivobexLib.UTF8Encoding, true, -1, true);
                var obj = new DeserializerBuilder().Build().Deserialize(reader);
                var yamlJson = new SerializerBuilder().JsonCompatible().Build().Serialize(obj);
                using var doc = JsonDocument.Parse(yamlJson);

                using var ms = new MemoryStream();

                // Writing through Utf8JsonWriter with relaxed escaping produces the byte form that
                // gets stored and is later parsed back by ReadMetadataFromDataRow.
                using var writer = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
                doc.WriteTo(writer);
                writer.Flush();
                var rawData = ms.ToArray();

                return (ReadPackageMetadata(rawData), rawData);
            }
        }
        // Reached only after every entry has been read without finding a pubspec.yaml.
        throw new InvalidPackageException("Could not find pubspec.yaml.");
    }

    public static Pubspec ReadMetadataFromDataRow(IPackageVersionTable row)
    {
        return ReadPackageMetadata(row.Manifest_Bytes);
    }

    public void WriteTo(Utf8JsonWriter writer)
    {
        this.root.WriteTo(writer);
    }

    /// <summary>
    /// Returns any value that is not JSON null as text; for objects and arrays JsonElement.ToString
    /// gives their raw JSON text.
    /// </summary>
    public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
    {
        if (this.root.TryGetProperty(name, out var val) && val.ValueKind != JsonValueKind.Null)
        {
            value = val.ToString();
            return true;
        }

        value = null;
        return false;
    }

    private static Pubspec ReadPackageMetadata(byte[] data)
    {
        using var doc = JsonDocument.Parse(data);
        // The root is cloned because the JsonDocument is disposed on return, and an uncloned
        // element would no longer be usable.
        var root = doc.RootElement.Clone();
        return new Pubspec(root);
    }
}
