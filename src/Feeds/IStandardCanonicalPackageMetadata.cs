using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// OBSOLETE: metadata contract for standard package feeds.
/// </summary>
/// <remarks>
/// This was expanded into a full <see cref="IFeedQueryPackage"/> implementation which should
/// be more functional and performant. This type is no longer used by any feed type in AlreFen => 19.0.53.
/// </remarks>
public interface IStandardCanonicalPackageMetadata
{
    /// <summary>Gets a value indicating whether existing feed items can be overwritten using the feed API.</summary>
    bool? AllowOverride { get; }
    /// <summary>Gets whether or not the package is deprecated.</summary>
    bool Deprecated { get; }
    /// <summary>Gets the reason the package has been deprecated.</summary>
    string? DeprecationReason { get; }
    /// <summary>Gets the formatted description of the package.</summary>
    FormattedText Description { get; }
    /// <summary>Gets the number of downloads or <see langword="null"/> if unknown.</summary>
    long? Downloads { get; }
    /// <summary>Gets the size of the package in bytes or <see langword="null"/> if unknown.</summary>
    long? Size { get; }
    /// <summary>Gets a value indicating the current state of the package.</summary>
    FeedPackageState PackageState { get; }
    /// <summary>Gets the license declaration of the package.</summary>
    PackageLicenseDeclaration LicenseDeclaration { get; }
    /// <summary>Gets a value indicating whether the package was listed or unlisted.</summary>
    bool Listed { get; }
    /// <summary>Gets the display name.</summary>
    string Name { get; }
    /// <summary>Gets the url for the origin of this package.</summary>
    string? OriginUrl { get; }
    /// <summary>Gets the date/time the package was published.</summary>
    DateTime? Published { get; }
    /// <summary>Gets the user or machine that published the package.</summary>
    string? PublishedBy { get; }
    /// <summary>Gets the package url and version id.</summary>
    PackageVersionId PUrl { get; }
    /// <summary>Gets the MD5 checksum as a byte array.</summary>
    byte[] MD5 { get; }
    /// <summary>Gets the SHA-1 checksum as a byte array.</summary>
    byte[] SHA1 { get; }
    /// <summary>Gets the SHA-256 checksum as a byte array.</summary>
    byte[] SHA256 { get; }
    /// <summary>Gets the SHA-512 checksum as a byte array.</summary>
    byte[] SHA512 { get; }
    /// <summary>Gets the parsed version number.</summary>
    PackageVersion Version { get; }
    /// <summary>Gets the groups of dependencies required by the package.</summary>
    IReadOnlyCollection<BrowsablePackageDependencyGroup> DependencyGroups { get; }
    /// <summary>Gets the feed-specific properties for this package.</summary>
    IReadOnlyList<TitledItem<FormattedText>> DisplayProperties { get; }
    /// <summary>Gets feed-speciifc blocks of displayed information for this package.</summary>
    IReadOnlyList<TitledItem<FormattedText>> DisplayBlocks { get; }
    IPackageVersionTable LocalPackageInfo { get; }
    string? FileName { get; }
    /// <summary>
    /// Attempts to get a feed-specific property by its name.  Property names can be found in BrowsablePackageDetail.xml
    /// in AlreFenPackages.dll.
    /// </summary>
    /// <param name="name">Property name.</param>
    /// <param name="value">Receives value of the property.</param>
    /// <returns>True if the property exists, false if not.</returns>
    bool TryGetProperty(string name, [MaybeNullWhen(false)] out object? value);
    string? DownloadUrl { get; }
    string? Summary { get;}
    /// <summary>Gets the local or remote relative path to the package icon.</summary>
    string? IconUrl { get; }

    /// <summary>
    /// These four members have defaults, so implementations need not supply them; a null Connector
    /// or Title means none is available.
    /// </summary>
    Connector? Connector => null;
    string? Title => null;
    /// <summary>
    /// The default wraps the already-loaded Description in a completed ValueTask, so an override is
    /// only needed when loading the description requires I/O.
    /// </summary>
    ValueTask<FormattedText?> GetDescriptionAsync(CancellationToken cancellationToken) => ValueTask.FromResult<FormattedText?>(this.Description);
    /// <summary>
    /// The default is an empty, never-null collection, so callers can enumerate the result without
    /// a null check.
    /// </summary>
    ValueTask<IReadOnlyCollection<RepackageHistory>> GetRepackageHistoryAsync(CancellationToken cancellationToken) => new([]);
}
