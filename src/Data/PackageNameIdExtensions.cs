/*
 * Adds an extension that builds a PackageNameId from any IPackageNameId row.
 */
namespace Privobex.AlreFen.Data;

public static class PackageNameIdExtensions
{
    public static PackageNameId ToPackageName(this IPackageNameId row)
        => PackageNameId.FromTable(row);
}
