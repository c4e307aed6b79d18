/*
 * Supplies Conan defaults for canonical package metadata: empty dependency groups and display
 * items, the file name from the purl's "file" qualifier, and a relative download path built from
 * the purl.
 */
using System.Collections.Generic;
using Privobex.Documentation;

namespace Privobex.AlreFen.Feeds.Conan;

public interface IConanPackage : IStandardCanonicalPackageMetadata
{
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups => [];
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties => [];
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];

    string IStandardCanonicalPackageMetadata.DownloadUrl => GetRelativeDownloadUrl(this.PUrl);
    string IStandardCanonicalPackageMetadata.FileName => this.PUrl.Qualifier["file"];

    public static string GetRelativeDownloadUrl(PackageVersionId purl)
    {
        // Example: rrev R and file F give v2/conans/{id}/revisions/R/files/F; with pid P and prev
        // V the path gains packages/P/revisions/V/ before files/.
        var pathSuffix = $"v2/conans/{new ConanPackageId(purl):U}/revisions/{purl.Qualifier["rrev"]}/";
        var pid = purl.Qualifier["pid"];
        if (!string.IsNullOrEmpty(pid))
            pathSuffix = $"{pathSuffix}packages/{pid}/revisions/{purl.Qualifier["prev"]}/";
        return pathSuffix + "files/" + purl.Qualifier["file"];
    }
}
