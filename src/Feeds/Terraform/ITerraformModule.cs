/*
 * Treats a Terraform module as standard canonical package metadata. Implementers supply the module
 * name, provider and package URL. The default members take the namespace from the package URL
 * group and build relative content paths. Size, license, dependencies, display data and property
 * lookup always return fixed null, none or empty answers.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace Privobex.AlreFen.Feeds.Terraform;

public interface ITerraformModule : IStandardCanonicalPackageMetadata
{
    string ModuleName { get; }
    string Provider { get; }

    string Namespace => this.PUrl.Name.Group!;
    JsonElement? ConnectorRegistryInfo => null;
    FormattedText? Readme => null;
    /// <summary>
    /// For namespace ns, module mod, provider prov and version 1.0.0 this gives
    /// ns/mod/prov/1.0.0/content.zip, and DownloadUrl gives the same path ending in content.upack.
    /// </summary>
    string ContentDownloadUrl => $"{this.Namespace}/{this.ModuleName}/{this.Provider}/{this.PUrl.Version}/content.zip";

    long? IStandardCanonicalPackageMetadata.Size => null;
    Licenses.PackageLicenseDeclaration IStandardCanonicalPackageMetadata.LicenseDeclaration => new Licenses.PackageLicenseDeclaration.None();
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups => [];
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties => [];
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];
    string IStandardCanonicalPackageMetadata.FileName => this.PUrl.Name.Name + "-" + this.PUrl.Version + ".upack";
    string? IStandardCanonicalPackageMetadata.DownloadUrl => $"{this.Namespace}/{this.ModuleName}/{this.Provider}/{this.PUrl.Version}/content.upack";
    bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, [MaybeNullWhen(false)] out object value)
    {
        value = null;
        return false;
    }
}
