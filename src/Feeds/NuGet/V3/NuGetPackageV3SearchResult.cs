/*
 * Models one NuGet V3 search hit together with the list of versions shown for it. That list comes
 * from one of three sources: a database row with a ready-made list, a search JSON object's
 * "versions" array, or a single V2 package. Equality and hashing defer to the base type, so two
 * results with different version lists can still compare equal.
 */
using System.Text.Json;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds.NuGet.V2;

namespace Privobex.AlreFen.Feeds.NuGet.V3;

public sealed class NuGetPackageV3SearchResult : NuGetPackageV3, IEquatable<NuGetPackageV3SearchResult>
{
    public NuGetPackageV3SearchResult(NuGetFeedPackageVersions_Extended data, IReadOnlyList<NuGetOtherVersion> versions, NuGetFeed feed) : base(data, feed)
    {
        this.Versions = versions;
    }
    public NuGetPackageV3SearchResult(JsonElement obj, NuGetConnector connector, string contentUrl) : base(obj, connector, contentUrl, null, null)
    {
        this.Versions = ReadObjectArray(obj.GetPropertyOrDefault("versions"), ParseOtherVersion);
    }
    public NuGetPackageV3SearchResult(AlreFenFeedPackageV2 v2, NuGetConnector connector, string contentUrl) : base(v2, connector, contentUrl)
    {
        // A V2 package carries only itself, so the list holds that one version and its download
        // count.
        this.Versions = [new NuGetOtherVersion(v2.Version, v2.VersionDownloadCount)];
    }

    public IReadOnlyList<NuGetOtherVersion> Versions { get; }

    private static NuGetOtherVersion ParseOtherVersion(JsonElement obj)
    {
        // Array entries that are not objects yield null instead of a parsed version.
        if (obj.ValueKind != JsonValueKind.Object)
            return null;

        // GetProperty throws if an entry lacks "version".
        var version = obj.GetProperty("version").GetString();
        var downloads = obj.GetInt64OrNull("downloads");
        // A missing "downloads" value counts as 0.
        return new NuGetOtherVersion(NuGetVersion.Parse(version), downloads ?? 0);
    }

    public bool Equals(NuGetPackageV3SearchResult other) => base.Equals(other);
    public override bool Equals(object obj) => this.Equals(obj as NuGetPackageV3SearchResult);
    /// <summary>
    /// This matches the base-only Equals, so equal results hash alike.
    /// </summary>
    public override int GetHashCode() => base.GetHashCode();

}
