/*
 * Reads the upack.json of a Terraform module package and turns it into the package identity and
 * module fields. The json comes either from the zip package itself or from manifest bytes stored
 * on a data row. Both paths parse with UniversalPackageMetadata and build the manifest with the
 * same constructor, which checks the name and version and picks out the summary and readme.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using Privobex.UPack;
using Privobex.UPack.Packaging;

namespace Privobex.AlreFen.Feeds.Terraform;

public sealed class TerraformUPackManifest : IPackageManifest<TerraformUPackManifest>
{
    private readonly Func<string, string?> getProperty;

    public PackageVersionId PUrl { get; }
    public string ModuleName { get; }
    public string Provider { get; }
    public string? Summary { get; }
    public string? Readme { get; }

    private TerraformUPackManifest(UniversalPackageMetadata upackJson)
    {
        var version = upackJson.Version ?? throw new InvalidPackageException("Missing required property \"version\"");
        // The name must split on dots into exactly two parts, e.g. mod.prov gives module mod and
        // provider prov, while a.b.c or a name without a dot is rejected.
        var nameParts = (upackJson.Name ?? throw new InvalidPackageException("Missing required property \"name\"")).Split('.');
        if (nameParts.Length != 2)
            throw new InvalidPackageException("Property \"name\" must be formatted as {moduleName}.{provider}");

        this.ModuleName = nameParts[0];
        this.Provider = nameParts[1];

        this.PUrl = new PackageVersionId(
            new PackageNameId("terraform", this.ModuleName + "." + this.Provider, upackJson.Group),
            version.ToString(),
            new PUrlQualifier(),
            id: null
        );

        // Keeps the parsed metadata reachable so TryGetProperty can read any property later.
        this.getProperty = name => upackJson[name]?.ToString();

        this.Summary = upackJson["summary"]?.ToString();
        // The readme is taken from modulePackaging.registryMetadata.root.readme only when every
        // level is a dictionary; otherwise Readme stays null.
        if (upackJson is IDictionary<string, object> d
            && d.TryGetValue("modulePackaging", out var p) && p is IDictionary<string, object> pk
            && pk.TryGetValue("registryMetadata", out var m) && m is IDictionary<string, object> md
            && md.TryGetValue("root", out var r) && r is IDictionary<string, object> rt
            && rt.TryGetValue("readme", out var re))
        {
            this.Readme = re?.ToString();
        }
    }

    Licenses.PackageLicenseDeclaration IPackageManifest.LicenseDeclaration => new Licenses.PackageLicenseDeclaration.None();

    static (TerraformUPackManifest, byte[]) IPackageManifest<TerraformUPackManifest>.ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        // leaveOpen keeps the caller's stream usable after the archive is disposed.
        using var archive = new ZipArchive(packageStream, ZipArchiveMode.Read, leaveOpen: true);
        using var upackJsonStream = (archive.GetEntry("upack.json") ?? throw new InvalidDataException("upack.json not found in package.")).Open();
        using var ms = new MemoryStream();
        upackJsonStream.CopyTo(ms);
        // Rewinding after CopyTo lets Parse read from the start. ToArray returns the full content
        // whatever the position, giving the raw manifest bytes alongside the parsed result.
        ms.Position = 0;
        return (new TerraformUPackManifest(UniversalPackageMetadata.Parse(ms)), ms.ToArray());
    }

    static TerraformUPackManifest IPackageManifest<TerraformUPackManifest>.ReadMetadataFromDataRow(Data.IPackageVersionTable row)
    {
        // Rebuilds the manifest from the stored bytes through the same constructor, so the same
        // name and version checks apply.
        using var s = new MemoryStream(row.Manifest_Bytes!);
        return new TerraformUPackManifest(UniversalPackageMetadata.Parse(s));
    }

    bool IPackageManifest.TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
    {
        value = this.getProperty(name);
        // A property that is missing, or whose text is empty, counts as not found; a found value
        // is returned in its string form.
        return value != null && !string.IsNullOrEmpty(value.ToString());
    }
}
