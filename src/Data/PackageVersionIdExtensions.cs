/*
 * Adds an extension that builds a PackageVersionId from any IPackageVersionId row.
 */
namespace Privobex.AlreFen.Data;

public static class PackageVersionIdExtensions
{
    public static PackageVersionId GetPUrl(this IPackageVersionId row)
        => PackageVersionId.FromTable(row);
}
