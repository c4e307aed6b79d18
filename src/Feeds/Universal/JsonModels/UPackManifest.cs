using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Privobex.Data.SqlClient;
using Privobex.Documentation;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;
using Privobex.Serialization;
using Privobex.UPack;
using Privobex.UPack.Packaging;
using Privobex.Web;

#pragma warning disable IDE0130
namespace Privobex.AlreFen.Feeds.Universal.JsonModels;
#pragma warning restore IDE0130

/// <summary>
/// Represents the upack.json file
/// </summary>
/// <param name="Version">The version of the package.</param>           
/// <param name="ProjectUrl">The project URL for the package.</param>
/// <param name="CreatedBy">The creator of the package.</param>        
/// <param name="CreatedDate">The created date of the package.</param>        
/// <param name="CreatedUsing">The tool used to create the package.</param>        
/// <param name="Tags">The list of custom tags associated with this package.</param> 
/// <param name="Contents">The list of file or folder contents of this package.</param>
/// <param name="MetaContents">The list of meta content files or folders contained in this package (excluded from contents listing).</param>        
public sealed record UPackManifest : UPackJsonData, IPackageManifest<UPackManifest>
{
    /// <summary>
    /// The version of the package.
    /// </summary>           
    public required string Version { get; init; }
    /// <summary>
    /// The version of the package.
    /// </summary>           
    protected override string GetVersion() => this.Version;
    /// <summary>
    /// The project URL for the package.
    /// </summary>
    public string? ProjectUrl { get; init; }
    /// <summary>
    /// The creator of the package.
    /// </summary>        
    public string? CreatedBy { get; init; }
    /// <summary>
    /// The created date of the package.
    /// </summary>        
    [JsonConverter(typeof(UPackDateTimeConverter))]
    public DateTime? CreatedDate { get; init; }
    /// <summary>
    /// The tool used to create the package.
    /// </summary>        
    public string? CreatedUsing { get; init; }
    /// <summary>
    /// The list of custom tags associated with this package.
    /// </summary> 
    public List<string>? Tags { get; init; }
    /// <summary>
    /// The list of dependencies of this package.
    /// </summary>
    public List<string>? Dependencies { get; init; }
    /// <summary>
    /// The list of file or folder contents of this package.
    /// </summary>
    [JsonConverter(typeof(VPackContentDataListConverter))]
    public List<VPackContentData>? Contents { get; init; }
    /// <summary>
    /// The list of meta content files or folders contained in this package (excluded from contents listing).
    /// </summary>        
    [JsonConverter(typeof(VPackContentDataListConverter))]
    public List<VPackContentData>? MetaContents { get; init; }
    /// <summary>
    /// Gets the history of when this package was repackaged.
    /// </summary>        
    [JsonConverter(typeof(UPackRepackageDataListConverter))]
    public List<UPackRepackageData>? RepackageHistory { get; init; }

    /// <summary>
    /// Gets parsed dependencies (a Name/VersionExpression pair).
    /// </summary>
    /// <returns> <see cref="IEnumerable<UniversalPackageDependency>"/> </returns>
    public IEnumerable<UniversalPackageDependency> GetParsedDependencies()
    {
        // A manifest without dependencies yields an empty sequence.
        if (this.Dependencies == null)
            yield break;
        // Parsing is deferred, so a malformed entry throws only when the sequence reaches it.
        foreach (var dependency in this.Dependencies)
            yield return UniversalPackageDependency.Parse(dependency);
    }

    /// <summary>
    /// Deserulaizes the element into a manifest.
    /// </summary>
    public static UPackManifest Deserialize(JsonElement el) => UPackJsonData.Deserialize<UPackManifest>(el);

    /// <inheritdoc/>
    public override IEnumerable<TitledItem<FormattedText>> GetDisplayProperties()
    {
        // Tags are listed first, as a JSON array, ahead of the extension data.
        if (this.Tags?.Count > 0)
            yield return new TitledItem<FormattedText>("Tags", new FormattedText(JsonSerializer.Serialize(this.Tags), TextFormat.Text));
        foreach (var el in base.GetDisplayProperties())
            yield return el;
    }

    /// <summary>
    /// The package stream is left open for the caller, and the raw manifest bytes are returned
    /// together with the parsed record.
    /// </summary>
    static (UPackManifest, byte[]) IPackageManifest<UPackManifest>.ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        // A package without a top-level upack.json entry is rejected with InvalidDataException.
        using var archive = new ZipArchive(packageStream, ZipArchiveMode.Read, true);
        using var jsonStream =
            (
                archive.GetEntry("upack.json")
                ?? throw new InvalidDataException("upack.json not found in package.")
            ).Open();
        // The entry is buffered so the same bytes can be parsed and then returned unchanged.
        using var buffer = new MemoryStream();
        jsonStream.CopyTo(buffer);
        // The copy leaves the buffer at its end, so it is rewound before parsing.
        buffer.Position = 0;
        using var manifestDoc = JsonDocument.Parse(buffer); // Parse with position at zero
        // ToArray copies the whole buffer whatever its position, so this rewind does not change
        // the returned bytes.
        buffer.Position = 0;
        return (
            Deserialize(manifestDoc.RootElement),
            buffer.ToArray()
        );
    }

    static UPackManifest IPackageManifest<UPackManifest>.ReadMetadataFromDataRow(IPackageVersionTable row)
    {
        try
        {
            // A manifest whose JSON root is not an object goes to the fallback record below, like
            // any other JSON error.
            var manifest = JsonNode.Parse(row.Manifest_Bytes.AsSpan())
                as JsonObject ?? throw new JsonException("Expected a JsonObject");
            // defaults from package
            if (manifest["name"] == null)
            {
                // When the stored manifest has no name, name, group and version are all taken from
                // the row, overwriting any group or version it already holds.
                manifest["name"] = row.Package_Name;
                manifest["group"] = row.PackageGroup_Name;
                manifest["version"] = row.Package_Version;
            }
            // Required Name and Version missing after this step also raise JsonException, which
            // leads to the fallback record.
            return JsonSerializer.Deserialize(manifest, UPackJsonContext.Default.UPackManifest)
                ?? throw new JsonException("Could not deserialize JsonObject");
        }
        catch (JsonException ex)
        {
            // The row's own name, group and version stay usable, and the raw manifest text is
            // placed in the description so the package can still be listed and downloaded.
            var invalidPackage = new UPackManifest()
            {
                Name = row.Package_Name,
                Group = row.PackageGroup_Name,
                Version = row.Package_Version,
                ShortDescription = "Invalid Manifest File (see Description",
                Description = $$"""
                **An unexpected error occurred parsing the upack.json manifest**: *{{ex.Message}}*

                This likely means that an earlier version of AlreFen allowed an invalid manifest to be uploaded but did not display an error.
                You can still download this package, but AlreFen will not be able to parse/understand the upack.json file. 

                ### Invalid Manifest Contents
                Please [let us know](https://forums.example/) you received this error and share following:
                ```
                {{PrivobexLib.UTF8Encoding.GetString(row.Manifest_Bytes ?? [])}}
                ```
                """,
            };
            // Only JsonException is caught; any other failure reaches the caller.
            return invalidPackage;
        }
    }

    /// <summary>
    /// Universal manifests declare no license.
    /// </summary>
    PackageLicenseDeclaration IPackageManifest.LicenseDeclaration => new PackageLicenseDeclaration.None();

    /// <summary>
    /// The interface members pass through to the shared implementations in UPackJsonData.
    /// </summary>
    PackageVersionId IPackageManifest.PUrl => this.PUrl;

    bool IPackageManifest.TryGetProperty(string name, [MaybeNullWhen(false)] out object value)
        => this.TryGetProperty(name, out value);
}
