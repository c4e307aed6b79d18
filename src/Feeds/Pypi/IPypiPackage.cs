/*
 * Describes PyPI package metadata and supplies defaults for the canonical download path and an
 * empty set of display blocks.
 */
namespace Privobex.AlreFen.Feeds.Pypi;
#nullable enable

public interface IPypiPackage : IStandardCanonicalPackageMetadata
{
    string? RequiresPython { get; }

    Dictionary<string, string> Hashes { get; }

    string? Url { get; }

    string PossiblyNonnormalizedName { get; }

    string? Yanked { get; }

    /// <summary>
    /// Path segments are the name, the normalized version and then the file name.
    /// </summary>
    string IStandardCanonicalPackageMetadata.DownloadUrl => $"download/{this.Name}/{this.Version.ToNormalizedUniqueString()}/{this.FileName}";
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];
}
