using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Apk;

/// <summary>
/// An Alpine package, stored locally or listed by a connector's APKINDEX.
/// </summary>
public interface IApkPackage : IStandardCanonicalPackageMetadata
{
    /// <summary>
    /// Gets the package information (.PKGINFO fields, or the index entry of a remote package).
    /// </summary>
    PkgInfo Manifest { get; }
    /// <summary>
    /// Gets the checksum as written in the index "C:" field.
    /// </summary>
    string? Checksum { get; }
    string? ETag { get; }

    FormattedText IStandardCanonicalPackageMetadata.Description => new(this.Manifest["pkgdesc"] as string ?? string.Empty, TextFormat.Text);
    string IStandardCanonicalPackageMetadata.FileName => $"{this.Name}-{this.Version}.apk";
    /// <summary>
    /// Relative to the feed's API URL, as APK clients request it: {arch}/{name}-{version}.apk.
    /// </summary>
    string IStandardCanonicalPackageMetadata.DownloadUrl => $"{Uri.EscapeDataString(this.PUrl.Qualifier["arch"] ?? "noarch")}/{Uri.EscapeDataString(this.Name)}-{Uri.EscapeDataString(this.Version.ToString()!)}.apk";
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups
        => [new BrowsablePackageDependencyGroup("Dependencies", (this.Manifest["depend"] as IEnumerable<string> ?? []).Select(d => new Dependency(d)))];
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties => [];
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];

    private sealed class Dependency : BrowsablePackageDependency
    {
        public Dependency(string value)
        {
            // e.g. "musl>=1.2" or "so:libc.musl-x86_64.so.1"
            int i = value.IndexOfAny(['<', '>', '=', '~']);
            this.DisplayName = i > 0 ? value[..i] : value;
            this.DisplayVersion = i > 0 ? value[i..] : string.Empty;
        }

        public override string DisplayName { get; }
        public override string DisplayVersion { get; }
    }
}
