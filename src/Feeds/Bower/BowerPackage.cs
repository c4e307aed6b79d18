using System.Threading;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds.Bower;

/// <summary>
/// Represents a Bower package.
/// </summary>
public sealed class BowerPackage : IBasicPackageInfo
{

    /// <summary>
    /// Creates a BowerPackage object.
    /// </summary>
    public BowerPackage(string name, string repositoryUrl, long hits, bool isLocal)
    {
        this.Name = name;
        this.RepositoryUrl = repositoryUrl;
        this.Hits = hits;
        this.IsLocal = isLocal;
    }

    /// <summary>
    /// Gets the package name.
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// Gets the package's repository URL.
    /// </summary>
    public string RepositoryUrl { get; }
    /// <summary>
    /// Gets the total number of times this package was downloaded.
    /// </summary>
    public long Hits { get; }
    /// <summary>
    /// Gets a value indicating whether the package is stored in a local repository (rather than the
    /// upstream connector).
    /// </summary>
    public bool IsLocal { get; }

    string IBasicPackageInfo.Id => this.Name;
    FeedType IBasicPackageInfo.Type => FeedType.Bower;
    string IBasicPackageInfo.Group => string.Empty;
    string IBasicPackageInfo.Name => this.Name;
    /// <summary>
    /// Every Bower package reports the same empty version.
    /// </summary>
    PackageVersion IBasicPackageInfo.Version => EmptyBowerVersion.Value;

    /// <summary>
    /// FromConnector and LocallyStored are always opposites.
    /// </summary>
    bool IBasicPackageInfo.FromConnector => !this.IsLocal;
    bool IBasicPackageInfo.LocallyStored => this.IsLocal;

    /// <summary>
    /// There are no extra properties, so every name yields null.
    /// </summary>
    Task<object?> IBasicPackageInfo.GetPropertyAsync(string name, CancellationToken cancellationToken) => Task.FromResult<object?>(null);

    /// <summary>
    /// This is a placeholder version. Every instance equals every other and compares as 0, it
    /// prints as an empty string, and parsing accepts any input. So version ordering never
    /// separates Bower packages.
    /// </summary>
    private sealed class EmptyBowerVersion : IPackageVersion<EmptyBowerVersion>, IParsable<EmptyBowerVersion>, IEquatable<EmptyBowerVersion>, IComparable<EmptyBowerVersion>
    {
        bool IPackageVersion.IsPrerelease => false;
        public static PackageVersion<EmptyBowerVersion> Value = new(new());
        public override bool Equals(object? obj) => true;
        /// <summary>
        /// The hash is constant, which is consistent with Equals always returning true.
        /// </summary>
        public override int GetHashCode() => 1000;
        public override string ToString() => string.Empty;
        static EmptyBowerVersion IParsable<EmptyBowerVersion>.Parse(string s, IFormatProvider? provider) => new();
        int IComparable<EmptyBowerVersion>.CompareTo(EmptyBowerVersion? other) => 0;
        bool IEquatable<EmptyBowerVersion>.Equals(EmptyBowerVersion? other) => true;
        static bool IParsable<EmptyBowerVersion>.TryParse(string? s, IFormatProvider? provider, out EmptyBowerVersion result)
        {
            result = new();
            return true;
        }
        string IPackageVersion.ToNormalizedUniqueString() => string.Empty;
    }
}
