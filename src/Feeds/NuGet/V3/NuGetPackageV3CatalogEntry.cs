/*
 * Models one package entry from a NuGet V3 catalog, built from a database row, a catalog JSON
 * object or a V2 feed package. Each constructor runs the shared base setup first, then copies the
 * package size from its own source. The JSON path also reads an optional base64 package hash.
 */
using System.Text.Json;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds.NuGet.V2;

namespace Privobex.AlreFen.Feeds.NuGet.V3;

public sealed class NuGetPackageV3CatalogEntry : NuGetPackageV3
{
    public NuGetPackageV3CatalogEntry(NuGetFeedPackageVersions_Extended data, NuGetFeed feed) : base(data, feed)
    {
        base.Size = data.Package_Size;
    }
    public NuGetPackageV3CatalogEntry(JsonElement obj, NuGetConnector connector, string contentUrl) : base(obj, connector, contentUrl, ReadHash(obj), null)
    {
        // GetProperty throws if "packageSize" is absent, so catalog JSON must carry it.
        base.Size = obj.GetProperty("packageSize").GetInt64();
    }
    public NuGetPackageV3CatalogEntry(AlreFenFeedPackageV2 v2, NuGetConnector connector, string contentUrl) : base(v2, connector, contentUrl)
    {
        base.Size = v2.PackageSize;
    }

    /// <summary>
    /// Hides the nullable base size and reports 0 when no size was recorded.
    /// </summary>
    public new long Size => base.Size.GetValueOrDefault();

    private static byte[] ReadHash(JsonElement obj)
    {
        // A hash comes back only if the property exists, is a string and holds valid base64;
        // otherwise the base gets null.
        if (obj.TryGetProperty("packageHash", out var hashProp) && hashProp.ValueKind == JsonValueKind.String && hashProp.TryGetBytesFromBase64(out var hash))
            return hash;

        return null;
    }
}
