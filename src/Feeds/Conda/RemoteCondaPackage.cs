/*
 * Presents a Conda package manifest obtained through a connector, plus caller-supplied hashes and
 * size, as standard canonical package metadata for a package in the Remote state. Name, version,
 * summary, license, package URL and published time read through to the manifest. Fields the
 * manifest lacks are fixed: never deprecated, always listed, no download count, publisher, SHA1 or
 * SHA512.
 */
using System.Diagnostics.CodeAnalysis;
using Privobex.Data;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds.Conda;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Conda;

internal sealed class RemoteCondaPackage : ICondaPackage, IStandardCanonicalPackageMetadata
{
    /// <summary>
    /// Hashes and size are stored as given, without checking their lengths or values.
    /// </summary>
    public RemoteCondaPackage(CondaPackageManifest manifest, CondaConnector connector, byte[] md5, byte[] sha256, long size)
    {
        this.Connector = connector;
        this.Manifest = manifest;
        this.Size = size;
        this.MD5 = md5;
        this.SHA256 = sha256;
    }

    public CondaConnector Connector { get; }
    public CondaPackageManifest Manifest { get; }
    Connector IStandardCanonicalPackageMetadata.Connector => this.Connector;
    bool? IStandardCanonicalPackageMetadata.AllowOverride => null;
    bool IStandardCanonicalPackageMetadata.Deprecated => false;

    string? IStandardCanonicalPackageMetadata.DeprecationReason => null;

    long? IStandardCanonicalPackageMetadata.Downloads => null;
    public long? Size { get; }
    PackageLicenseDeclaration IStandardCanonicalPackageMetadata.LicenseDeclaration => this.Manifest.LicenseDeclaration;
    bool IStandardCanonicalPackageMetadata.Listed => true;
    string IStandardCanonicalPackageMetadata.Name => this.Manifest.Name;
    /// <summary>
    /// The origin is the connector's URL, so every package from one connector reports the same
    /// origin.
    /// </summary>
    string IStandardCanonicalPackageMetadata.OriginUrl => this.Connector.ConnectorUrl;
    /// <summary>
    /// Timestamp is read as milliseconds since the Unix epoch, so 1500 gives 1.5 seconds past it;
    /// zero or negative means unknown and yields null.
    /// </summary>
    DateTime? IStandardCanonicalPackageMetadata.Published => this.Manifest.Timestamp > 0 ? DateTime.UnixEpoch.Add(TimeSpan.FromMilliseconds(this.Manifest.Timestamp)) : null;
    string? IStandardCanonicalPackageMetadata.PublishedBy => null;
    PackageVersionId IStandardCanonicalPackageMetadata.PUrl => this.Manifest.PUrl;
    public byte[] MD5 { get; }
    byte[]? IStandardCanonicalPackageMetadata.SHA1 => null;
    public byte[] SHA256 { get; }
    byte[]? IStandardCanonicalPackageMetadata.SHA512 => null;
    PackageVersion IStandardCanonicalPackageMetadata.Version => this.Manifest.Version;
    string? IStandardCanonicalPackageMetadata.Summary => this.Manifest.Summary;
    FeedPackageState IStandardCanonicalPackageMetadata.PackageState => FeedPackageState.Remote;
    IPackageVersionTable? IStandardCanonicalPackageMetadata.LocalPackageInfo => null;
    /// <summary>
    /// Unknown property names are resolved entirely by the manifest.
    /// </summary>
    bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, [MaybeNullWhen(false)] out object value) => this.Manifest.TryGetProperty(name, out value);
}
