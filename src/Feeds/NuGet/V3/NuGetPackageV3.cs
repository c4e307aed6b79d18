/*
 * Three constructors fill one set of properties from three sources: a feed row with its stored
 * nuspec bytes, a V3 JSON element from a connector, or a V2 OData entry from a connector. Each
 * constructor keeps at most one of the manifest, json or v2 fields. GetLicenseDeclaration and
 * GetPropertyAsync later read further data from whichever of those is set, checked in that order.
 * Two instances are equal when their id (ignoring case), version and Remote flag match. The static
 * helpers read V3 JSON loosely: a missing property, or one of the wrong kind, gives null or an
 * empty list instead of throwing.
 */
using System.Text.Json;
using Privobex.AlreFen.Feeds.NuGet.V2;
using Privobex.AlreFen.Licenses;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds.NuGet.V3;

/// <summary>
/// A NuGet package version as the V3 API describes it (registration catalog entry or search result), built from a local
/// feed row, from V3 JSON of a connector, or from a V2 OData entry of a connector.
/// </summary>
public class NuGetPackageV3 : IEquatable<NuGetPackageV3>
{
    /// <summary>
    /// At most one of these three is non-null, depending on the constructor used. A feed row with
    /// no manifest bytes leaves all three null, so that package reports no license and no
    /// properties.
    /// </summary>
    private readonly NuGetPackageMetadata? manifest;
    private readonly JsonElement? json;
    private readonly AlreFenFeedPackageV2? v2;
    /// <summary>
    /// Each constructor fills the hashes its source provides; the V3 constructor fills only
    /// SHA-512, from its hash argument.
    /// </summary>
    private readonly byte[]? sha512;
    private readonly byte[]? sha1;

    /// <summary>
    /// A package stored in (or cached by) the feed.
    /// </summary>
    public NuGetPackageV3(NuGetFeedPackageVersions_Extended data, NuGetFeed feed)
    {
        ArgumentNullException.ThrowIfNull(data);

        // An empty or missing manifest leaves title, summary, description and icons null, and
        // tags, authors and dependency groups empty.
        this.manifest = data.Manifest_Bytes is { Length: > 0 } ? new NuGetPackageMetadata(data.Manifest_Bytes) : null;
        this.Id = data.Package_Name;
        this.Version = PackageVersion<NuGetVersion>.Parse(data.Package_Version);
        this.Title = this.manifest?.Title;
        this.Summary = this.manifest?.Summary;
        this.Description = this.manifest?.Description;
        this.IconUrl = this.manifest?.IconUrl;
        this.Icon = this.manifest?.Icon;
        this.Listed = data.Listed_Indicator;
        this.Downloads = data.Download_Count;
        this.Published = data.Published_Date;
        this.PublishedBy = data.PublishedBy_User_Name;
        this.Tags = this.manifest?.Tags ?? [];
        this.Authors = this.manifest?.Authors ?? [];
        this.DependencyGroups = this.manifest?.DependencyGroups ?? [];
        // A feed row records no deprecation reason, so "Other" is used with the stored text as the
        // message; a null indicator counts as not deprecated.
        this.Deprecation = (data.Deprecated_Indicator ?? false) ? new PackageDeprecationData { Reasons = ["Other"], Message = data.DeprecationReason_Text } : null;
        this.Remote = false;
        this.Cached = data.Cached_Indicator;
        // A null Allow_Indicator leaves the override null, not false.
        this.AllowDownloadOverride = data.Allow_Indicator is { } allow ? (bool)allow : null;
        this.sha512 = data.Hash_SHA512_Bytes;
        this.sha1 = data.Hash_SHA1_Bytes;
        this.Feed = feed;
    }
    /// <summary>
    /// A catalog entry (or search result) of a V3 connector; <paramref name="contentUrl"/> is where the .nupkg is.
    /// </summary>
    public NuGetPackageV3(JsonElement obj, NuGetConnector connector, string contentUrl, byte[]? hash, string? catalogEntryUrl)
    {
        // Clone detaches the element from its JsonDocument, so the stored json stays readable
        // after the caller disposes that document.
        var data = obj.Clone();
        this.json = data;
        this.Id = data.GetProperty("id").GetString()!;
        this.Version = PackageVersion<NuGetVersion>.Parse(data.GetProperty("version").GetString()!);
        this.Title = GetString(data, "title");
        this.Summary = GetString(data, "summary");
        this.Description = GetString(data, "description");
        this.IconUrl = GetString(data, "iconUrl");
        // Only an explicit JSON false unlists the package; a missing property, a null or any other
        // value counts as listed.
        this.Listed = data.GetPropertyOrDefault("listed") is { ValueKind: JsonValueKind.False } ? false : true;
        // The value read from totalDownloads is used when there is one, else the value read from
        // downloads; null when neither gives one.
        this.Downloads = data.GetInt64OrNull("totalDownloads") ?? data.GetInt64OrNull("downloads");
        // The date is set only when the property is a string that parses as a DateTime; anything
        // else gives null.
        this.Published = data.GetPropertyOrDefault("published") is { ValueKind: JsonValueKind.String } p && p.TryGetDateTime(out var published) ? published : null;
        // Given as a single string, tags are split on spaces and authors on commas, as
        // GetStringList handles both forms.
        this.Tags = GetStringList(data, "tags", ' ');
        this.Authors = GetStringList(data, "authors", ',');
        // A dependencyGroups value that is not an array gives no groups; elements that are not
        // objects come back null from ParseDependencyGroup and are dropped.
        this.DependencyGroups = ReadObjectArray(data.GetPropertyOrDefault("dependencyGroups"), ParseDependencyGroup).Where(g => g is not null).ToList();
        this.Deprecation = ParseDeprecation(data.GetPropertyOrDefault("deprecation"));
        this.Remote = true;
        this.Cached = false;
        this.RemoteContentUrl = contentUrl;
        this.ExternalCatalogEntryUrl = catalogEntryUrl;
        this.sha512 = hash;
        this.Connector = connector;
    }
    /// <summary>
    /// An entry of a V2 (OData) connector; <paramref name="contentUrl"/> is where the .nupkg is.
    /// </summary>
    public NuGetPackageV3(AlreFenFeedPackageV2 v2, NuGetConnector connector, string contentUrl)
    {
        ArgumentNullException.ThrowIfNull(v2);

        this.v2 = v2;
        this.Id = v2.Id;
        this.Version = v2.Version;
        this.Title = v2.Title;
        this.Summary = v2.Summary;
        this.Description = v2.Description;
        this.IconUrl = v2.IconUrl;
        this.Listed = v2.Listed;
        this.Downloads = v2.DownloadCount;
        this.Published = v2.Published;
        this.Tags = string.IsNullOrWhiteSpace(v2.Tags) ? [] : v2.Tags.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        this.Authors = v2.Authors ?? (IReadOnlyList<string>)[];
        // V2 dependencies are a flat list that carries a framework on each entry, so they are
        // grouped by framework, with null becoming "" (all frameworks). Entries without a package
        // id are left out, but their group remains: a framework whose only entry has no id gives a
        // group with no dependencies.
        this.DependencyGroups = (v2.Dependencies ?? (IReadOnlyList<NuGetPackageDependency>)[])
            .GroupBy(d => d.TargetFramework ?? string.Empty)
            .Select(g => new NuGetPackageDependencyGroup(g.Key, g.Where(d => !string.IsNullOrEmpty(d.PackageId)).Select(d => new NuGetPackageDependencyV3(d.PackageId, d.VersionRange)).ToList()))
            .ToList();
        this.Remote = true;
        this.Cached = v2.IsCached;
        this.RemoteContentUrl = contentUrl;
        // The hash is Base64 text. SHA1 goes to sha1; an empty algorithm or SHA512 goes to sha512;
        // any other algorithm name stores nothing. Text that is not Base64 throws a
        // FormatException, which is caught, so the package then has no hash.
        if (!string.IsNullOrEmpty(v2.PackageHash))
        {
            try
            {
                var hash = Convert.FromBase64String(v2.PackageHash);
                if (string.Equals(v2.PackageHashAlgorithm, "SHA1", StringComparison.OrdinalIgnoreCase))
                    this.sha1 = hash;
                else if (string.IsNullOrEmpty(v2.PackageHashAlgorithm) || string.Equals(v2.PackageHashAlgorithm, "SHA512", StringComparison.OrdinalIgnoreCase))
                    this.sha512 = hash;
            }
            catch (FormatException)
            {
            }
        }
        this.Connector = connector;
    }

    public string Id { get; }
    public PackageVersion<NuGetVersion> Version { get; }
    public string? Title { get; }
    public string? Summary { get; }
    public string? Description { get; }
    public bool Listed { get; }
    public long? Downloads { get; }
    public string? IconUrl { get; }
    /// <summary>
    /// Path of an icon file inside the package, if the package has one.
    /// </summary>
    public string? Icon { get; }
    public DateTime? Published { get; }
    public string? PublishedBy { get; }
    /// <summary>
    /// None of the constructors set Size; only derived classes can.
    /// </summary>
    public long? Size { get; protected set; }
    public IReadOnlyList<string> Tags { get; }
    public IReadOnlyList<string> Authors { get; }
    public IReadOnlyList<NuGetPackageDependencyGroup> DependencyGroups { get; }
    public PackageDeprecationData? Deprecation { get; }
    /// <summary>
    /// True for a package that comes from a connector and is not stored in the feed.
    /// </summary>
    public bool Remote { get; }
    public bool Cached { get; }
    public PackageFilterStatus FilterStatus { get; set; }
    public bool? AllowDownloadOverride { get; }
    public string? RemoteContentUrl { get; }
    public string? ExternalCatalogEntryUrl { get; }
    public NuGetFeed? Feed { get; }
    public NuGetConnector? Connector { get; }

    /// <summary>
    /// The stored array itself is returned, not a copy; algorithms other than SHA-512 and SHA-1
    /// give null.
    /// </summary>
    public byte[]? GetPackageHash(PackageHashAlgorithm algorithm) => algorithm switch
    {
        PackageHashAlgorithm.SHA512 => this.sha512,
        PackageHashAlgorithm.SHA1 => this.sha1,
        _ => null
    };

    /// <summary>
    /// The license as declared: an SPDX expression, a file in the package, a URL, or none.
    /// </summary>
    public PackageLicenseDeclaration GetLicenseDeclaration()
    {
        // For a stored package only the nuspec's own declaration counts; JSON and V2 data are not
        // consulted.
        if (this.manifest is not null)
            return ((IPackageManifest)this.manifest).LicenseDeclaration;

        string? expression = null;
        string? file = null;
        string? url = null;
        if (this.json is { } data)
        {
            expression = GetString(data, "licenseExpression");
            file = GetString(data, "licenseFile");
            url = GetString(data, "licenseUrl");
        }
        else if (this.v2 is not null)
        {
            var license = this.v2.License;
            // The V2 license type is compared ignoring case and its value is taken as an
            // expression or a file; the license URL is read either way.
            if (string.Equals(license?.Type, "expression", StringComparison.OrdinalIgnoreCase))
                expression = license!.Value;
            else if (string.Equals(license?.Type, "file", StringComparison.OrdinalIgnoreCase))
                file = license!.Value;
            url = this.v2.LicenseUrl;
        }

        if (!string.IsNullOrWhiteSpace(expression))
            return new PackageLicenseDeclaration.Spdx(expression);
        if (!string.IsNullOrWhiteSpace(file))
            return new PackageLicenseDeclaration.File(file);
        // This one URL is not taken as a license, so a package whose only license data is that URL
        // gives None.
        if (!string.IsNullOrWhiteSpace(url) && url != "https://aka.ms/deprecateLicenseUrl")
            return new PackageLicenseDeclaration.Url(url);

        return new PackageLicenseDeclaration.None();
    }

    /// <summary>
    /// A named metadata property (nuspec element, V3 JSON property or V2 property), or null when the package has none.
    /// </summary>
    public Task<object?> GetPropertyAsync(string name, CancellationToken cancellationToken = default)
    {
        // If no source field is set, value stays null.
        object? value = null;
        if (this.manifest is not null)
        {
            ((IPackageManifest)this.manifest).TryGetProperty(name, out value);
        }
        else if (this.json is { } data)
        {
            var property = data.GetPropertyOrDefault(name);
            // A JSON number gives a long when it fits one, else a double. Missing or null
            // properties give null, and objects and arrays give their raw JSON text; for example,
            // "tags": ["a","b"] yields the text ["a","b"].
            value = property.ValueKind switch
            {
                JsonValueKind.String => property.GetString(),
                JsonValueKind.Number => property.TryGetInt64(out var l) ? l : property.GetDouble(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Undefined or JsonValueKind.Null => null,
                _ => property.GetRawText()
            };
        }
        else if (this.v2 is not null)
        {
            value = this.v2.TryGetProperty(name)?.PropertyValue;
        }

        // The lookup runs synchronously; its result is wrapped in a completed task.
        return Task.FromResult(value);
    }

    protected static IReadOnlyList<T> ReadObjectArray<T>(JsonElement? array, Func<JsonElement, T> read)
    {
        // A missing value, a null, or an object instead of an array gives an empty list. Every
        // element is passed to read whatever its kind, so read must cope with non-objects.
        if (array is not { ValueKind: JsonValueKind.Array } a)
            return [];

        return a.EnumerateArray().Select(read).ToList();
    }

    public bool Equals(NuGetPackageV3? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other is null)
            return false;

        // Because Remote is compared, a feed's own copy and a connector's entry with the same id
        // and version are not equal.
        return string.Equals(this.Id, other.Id, StringComparison.OrdinalIgnoreCase) && this.Version == other.Version && this.Remote == other.Remote;
    }
    public override bool Equals(object? obj) => this.Equals(obj as NuGetPackageV3);
    /// <summary>
    /// Remote is left out of the hash, so local and remote copies of one version share a hash code
    /// yet stay unequal.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(StringComparer.OrdinalIgnoreCase.GetHashCode(this.Id), this.Version);
    public override string ToString() => $"{this.Id} {this.Version}";

    /// <summary>
    /// Only a JSON string gives a value; a number or any other kind gives null.
    /// </summary>
    private static string? GetString(JsonElement obj, string name) => obj.GetPropertyOrDefault(name) is { ValueKind: JsonValueKind.String } v ? v.GetString() : null;
    /// <summary>
    /// A list property given either as a JSON array of strings or as one string with separators.
    /// </summary>
    private static IReadOnlyList<string> GetStringList(JsonElement obj, string name, char separator)
    {
        var value = obj.GetPropertyOrDefault(name);
        if (value.ValueKind == JsonValueKind.Array)
            return value.EnumerateArray().Where(e => e.ValueKind == JsonValueKind.String).Select(e => e.GetString()!.Trim()).Where(s => s.Length > 0).ToList();
        if (value.ValueKind == JsonValueKind.String)
            return value.GetString()!.Split(separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        return [];
    }
    private static NuGetPackageDependencyGroup? ParseDependencyGroup(JsonElement obj)
    {
        if (obj.ValueKind != JsonValueKind.Object)
            return null;

        var dependencies = ReadObjectArray(obj.GetPropertyOrDefault("dependencies"), ParseDependency).Where(d => d is not null).ToList();
        // A missing targetFramework gives "", a group for all frameworks; the null dependencies
        // were filtered out just before.
        return new NuGetPackageDependencyGroup(GetString(obj, "targetFramework") ?? string.Empty, dependencies!);
    }
    private static NuGetPackageDependencyV3? ParseDependency(JsonElement obj)
    {
        // A dependency that is not an object or has no id is dropped; a missing range is passed on
        // as an empty string.
        var id = obj.ValueKind == JsonValueKind.Object ? GetString(obj, "id") : null;
        if (string.IsNullOrEmpty(id))
            return null;

        return new NuGetPackageDependencyV3(id, new NuGetDependencyVersionRange(GetString(obj, "range") ?? string.Empty));
    }
    private static PackageDeprecationData? ParseDeprecation(JsonElement obj)
    {
        if (obj.ValueKind != JsonValueKind.Object)
            return null;

        // The alternate name and range are read only when alternatePackage is an object; otherwise
        // both are null.
        var alternate = obj.GetPropertyOrDefault("alternatePackage");
        // A reason that is not a JSON string is kept as its JSON text through ToString.
        return new PackageDeprecationData
        {
            Reasons = ReadObjectArray(obj.GetPropertyOrDefault("reasons"), e => e.ValueKind == JsonValueKind.String ? e.GetString()! : e.ToString()).ToArray(),
            Message = GetString(obj, "message"),
            AlternateName = alternate.ValueKind == JsonValueKind.Object ? GetString(alternate, "id") : null,
            AlternateVersions = alternate.ValueKind == JsonValueKind.Object ? GetString(alternate, "range") : null
        };
    }
}
