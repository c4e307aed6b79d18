using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Licenses;
using Privobex.Security;

namespace Privobex.AlreFen.Feeds.Debian;

/// <summary>
/// Represents a Debian package (.deb).
/// </summary>
public sealed class DebianPackage : IStandardServerPackageMetadata, IReadOnlyDictionary<string, string>
{
    private DebianPackage(string component, IReadOnlyDictionary<string, string> data, bool? allow = null)
    {
        this.Component = component ?? throw new ArgumentNullException(nameof(component));
        this.Data = data ?? throw new ArgumentNullException(nameof(data));
        this.AllowDownloadOverride = allow;
    }

    /// <summary>
    /// Lazy: each package is produced only as the caller enumerates, so the reader must stay open
    /// until the enumeration finishes.
    /// </summary>
    internal static IEnumerable<DebianPackage> ReadAll(string component, DebianConnector connector, DebianControlReader reader, DateTimeOffset? generatedDate)
    {
        while (reader.MoveNext())
        {
            yield return new DebianPackage(component, reader.Current)
            {
                Connector = connector, PublishDate = generatedDate
            };
        }
    }

    public static DebianPackage FromStream(string component, Stream packageStream)
    {
        var data = new Dictionary<string, string>();

        using (var md5 = HashFactory.GetMD5())
        using (var sha1 = HashFactory.GetSHA1())
        using (var sha256 = HashFactory.GetSHA256())
        using (var sha512 = HashFactory.GetSHA512())
        {
            // Every digest is computed in a single pass over the stream, which must be positioned
            // at its start and be seekable, because Length and Position are used afterwards.
            MultiHasher.ComputeHashes(
                packageStream,
                md5,
                sha1,
                sha256,
                sha512
            );
            data["Size"] = packageStream.Length.ToString();
            data["MD5sum"] = new HexString(md5.Hash!).ToString();
            data["SHA1"] = new HexString(sha1.Hash!).ToString();
            data["SHA256"] = new HexString(sha256.Hash!).ToString();
            data["SHA512"] = new HexString(sha512.Hash!).ToString();
        }

        // Rewinds because hashing consumed the stream; the archive is then read again from its
        // beginning.
        packageStream.Position = 0;

        var (dataReader, controlReader) = ArReader.Read(packageStream);
        using (dataReader)
        using (controlReader)
        {
            while (controlReader.MoveToNextEntry())
            {
                if (controlReader.Entry.Key == "./control")
                {
                    using (var s = controlReader.OpenEntryStream())
                    {
                        // Control fields are added after the computed ones, so a Size or
                        // checksum field inside the control file does not override them.
                        foreach (var p in new DebianControlReader(s).Single)
                            data.TryAdd(p.Key, p.Value);
                    }

                    return new DebianPackage(component, data);
                }
            }
        }

        // Thrown when the data archive contains no ./control entry.
        throw new InvalidDataException("missing control file");
    }

    public static DebianPackage FromTable(FeedPackageVersions_Extended packageData)
    {
        return new DebianPackage(
            packageData.PackageGroup_Name!,
            new DebianControlReader(packageData.Manifest_Bytes!).Single,
            packageData.Allow_Indicator
        )
        {
            RawData = packageData,
            PublishDate = new DateTimeOffset(packageData.Published_Date, TimeSpan.Zero),
            PublishedBy = packageData.PublishedBy_User_Name,
        };
    }

    /// <summary>
    /// Gets the connector that found this package, if it was retrieved from one.
    /// </summary>
    public DebianConnector? Connector { get; private set; }
    /// <summary>
    /// Gets the underlying table data, if this package was retrieved from the database.
    /// </summary>
    public FeedPackageVersions_Extended? RawData { get; private set; }
    /// <summary>
    /// Gets the publishing date (UTC), if known.
    /// </summary>
    public DateTimeOffset? PublishDate { get; private set; }
    /// <summary>
    /// Gets the name of the local user that published this package, if known.
    /// </summary>
    public string? PublishedBy { get; private set; }

    /// <summary>
    /// Gets the full name of the package.
    /// </summary>
    public string FullName => this.Component + this.Name + ":" + this.Architecture;
    /// <summary>
    /// Gets the component.
    /// </summary>
    public string Component { get; }
    /// <summary>
    /// Gets the name of the package.
    /// </summary>
    public string? Name => this.Data.GetValueOrDefault("Package");
    /// <summary>
    /// Gets the architecture.
    /// </summary>
    public string? Architecture => this.Data.GetValueOrDefault("Architecture");
    /// <summary>
    /// Gets the version string.
    /// </summary>
    public string? Version => this.Data.GetValueOrDefault("Version");
    /// <summary>
    /// Gets the parsed version.
    /// </summary>
    public PackageVersion<DebianVersion> DebianVersion => PackageVersion<DebianVersion>.Parse(this.Version);

    /// <summary>
    /// Gets the package MD5 hash.
    /// </summary>
    public HexString? Md5
    {
        get
        {
            if (!this.Data.ContainsKey("MD5sum"))
                return null;
            return HexString.Parse(this.Data["MD5sum"]);
        }
    }
    /// <summary>
    /// Gets the package SHA-1 hash.
    /// </summary>
    public HexString? Sha1
    {
        get
        {
            if (!this.Data.ContainsKey("SHA1"))
                return null;
            return HexString.Parse(this.Data["SHA1"]);
        }
    }
    /// <summary>
    /// Gets the package SHA-256 hash.
    /// </summary>
    public HexString? Sha256
    {
        get
        {
            if (!this.Data.ContainsKey("SHA256"))
                return null;
            return HexString.Parse(this.Data["SHA256"]);
        }
    }
    /// <summary>
    /// Gets the package SHA-512 hash.
    /// </summary>
    public HexString? Sha512
    {
        get
        {
            if (!this.Data.ContainsKey("SHA512"))
                return null;
            return HexString.Parse(this.Data["SHA512"]);
        }
    }

    /// <summary>
    /// Gets the package description.
    /// </summary>
    public string? Description => this.Data.GetValueOrDefault("Description");
    /// <summary>
    /// Gets the filename.
    /// </summary>
    public string? Filename => this.Data.GetValueOrDefault("Filename");
    /// <summary>
    /// Gets the size of this package, in bytes.
    /// </summary>
    public long? Size
    {
        // A stored size of 0 is reported as null, meaning unknown. A non-numeric value throws
        // FormatException.
        get => this.Data.ContainsKey("Size")
            ? AH.NullIf(Convert.ToInt64(this.Data["Size"], 10), 0)
            : null;
    }
    public bool? AllowDownloadOverride { get; }

    /// <summary>
    /// Throws NullReferenceException or ArgumentNullException when Name, Version or Architecture is
    /// missing from the data.
    /// </summary>
    public PackageVersionId PUrl => new PackageVersionId(
        new PackageNameId(
            FeedType.Debian,
            this.Name!,
            this.Component
        ),
        this.Version!,
        "arch=" + Uri.EscapeDataString(this.Architecture!)
    );

    private IReadOnlyDictionary<string, string> Data { get; }
    public IEnumerable<string> Keys => this.Data.Keys;
    public IEnumerable<string> Values => this.Data.Values;
    public int Count => this.Data.Count;
    public string this[string key] => this.Data[key];
    public bool ContainsKey(string key) => this.Data.ContainsKey(key);
    public bool TryGetValue(string key, out string value) => this.Data.TryGetValue(key, out value!);
    public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => this.Data.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.Data.GetEnumerator();

    string IBasicPackageInfo.Id => this.FullName;
    Task<object?> IBasicPackageInfo.GetPropertyAsync(string name, CancellationToken cancellationToken) => Task.FromResult<object?>(this.Data.GetValueOrDefault(name));
    FeedType IBasicPackageInfo.Type => FeedType.Debian;
    string IBasicPackageInfo.Group => this.Component;
    string IBasicPackageInfo.Name => this.Name!;
    PackageVersion IBasicPackageInfo.Version => this.DebianVersion;
    bool IBasicPackageInfo.FromConnector => this.Connector != null;
    bool IBasicPackageInfo.LocallyStored => this.RawData != null;

    long? IStandardServerPackageMetadata.Downloads => null;
    bool IStandardServerPackageMetadata.Listed => true;
    DateTime? IStandardServerPackageMetadata.Published => this.PublishDate?.UtcDateTime;
    bool IStandardServerPackageMetadata.Deprecated => false;
    string? IStandardServerPackageMetadata.DeprecationReason => null;
    string? IStandardServerPackageMetadata.OriginUrl => null;
    PackageLicenseDeclaration IStandardPackageMetadata.GetLicenseDeclaration() => new PackageLicenseDeclaration.None();
    /// <summary>
    /// Returns the stored MD5, SHA-1, SHA-256 or SHA-512 digest, or null when it is not stored.
    /// </summary>
    byte[]? IBasicPackageInfo.GetPackageHash(PackageHashAlgorithm algorithm)
    {
        return algorithm switch
        {
            PackageHashAlgorithm.MD5 => this.Md5?.ToByteArray(),
            PackageHashAlgorithm.SHA1 => this.Sha1?.ToByteArray(),
            PackageHashAlgorithm.SHA256 => this.Sha256?.ToByteArray(),
            PackageHashAlgorithm.SHA512 => this.Sha512?.ToByteArray(),
            _ => null,
        };
    }
    bool IStandardPackageMetadata.MatchesRange(AffectedVersionRange range)
    {
        return this.DebianVersion.IsInRange(range);
    }
}
