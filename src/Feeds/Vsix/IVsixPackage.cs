/*
 * Describes a VSIX package and supplies the canonical metadata defaults, including its download
 * path, file name and empty dependency and display lists.
 */
using System.Collections.ObjectModel;

namespace Privobex.AlreFen.Feeds.Vsix;

public interface IVsixPackage : IStandardCanonicalPackageMetadata
{
    VsixManifest Manifest { get; }
    ReadOnlyCollection<string> Tags { get; }
    string? IconPath { get; }
    string? PreviewImagePath { get; }

    /// <summary>
    /// Name is escaped only in the URL, so "My Ext" at version 1.0 gives downloads/My%20Ext/1.0.
    /// </summary>
    string IStandardCanonicalPackageMetadata.DownloadUrl => $"downloads/{Uri.EscapeDataString(Name)}/{Version}";
    string IStandardCanonicalPackageMetadata.FileName => $"{Name}-{Version}.vsix";
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups => [];
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties => [];
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];
}
