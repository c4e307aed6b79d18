/*
 * Adapts universal package metadata to the canonical package metadata interface through default
 * members. Description, display properties and property lookup come from the UPack JSON metadata,
 * and the file name and download path come from the package URL. There is no license declaration
 * and no display blocks.
 */
using Privobex.AlreFen.Feeds.Universal.JsonModels;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Universal;

public interface IUniversalPackage : IStandardCanonicalPackageMetadata
{
    UPackJsonData UPackMetadata { get; }

    /// <summary>
    /// The text is treated as Markdown, and the result is null when the metadata has no
    /// description.
    /// </summary>
    FormattedText? IStandardCanonicalPackageMetadata.Description => this.UPackMetadata.Description is null ? null : new(this.UPackMetadata.Description, TextFormat.Markdown);

    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties => this.UPackMetadata.GetDisplayProperties().ToList();

    bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out object value) => this.UPackMetadata.TryGetProperty(name, out value);

    /// <summary>
    /// For example, name "app" with version "1.2.0" gives "app-1.2.0.upack".
    /// </summary>
    string IStandardCanonicalPackageMetadata.FileName => this.PUrl.Name.Name + "-" + this.PUrl.Version + ".upack";

    /// <summary>
    /// A grouped package includes its group: "tools", "app" and "1.2.0" give
    /// "/download/tools/app/1.2.0".
    /// </summary>
    string IStandardCanonicalPackageMetadata.DownloadUrl => this.PUrl.Name.Group is not null ? $"/download/{this.PUrl.Name.Group}/{this.PUrl.Name.Name}/{this.Version}" : $"/download/{this.Name}/{this.Version}";
    PackageLicenseDeclaration IStandardCanonicalPackageMetadata.LicenseDeclaration => new PackageLicenseDeclaration.None();
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];
}
