/*
 * Reads an Id and Version pair from the key property values of query options, or returns null when
 * either is absent or empty.
 */
namespace Privobex.AlreFen.Feeds.NuGet.V2;

#nullable enable

internal static class PackageQueryOptionsExtensions 
{
    public static Tuple<string, string>? TryGetIdVersion(this NuGetQueryOptions options)
    {
        // At least two entries are required. Lookups are case-insensitive because of the
        // dictionary's comparer, and extra keys are ignored.
        if (options.PropertyValues.Count >= 2)
        {
            options.PropertyValues.TryGetValue(nameof(NuGetPackageV2.Id), out var id);
            if (!string.IsNullOrEmpty(id))
            {
                options.PropertyValues.TryGetValue(nameof(NuGetPackageV2.Version), out var ver);
                if (!string.IsNullOrEmpty(ver))
                    return new(id!, ver!);
            }
        }

        return null;
    }
}
#nullable disable
