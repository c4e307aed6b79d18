/*
 * Shared Atom and JSON formatters for AlreFenFeedPackage; the Atom one keeps no per-call state
 * between writes.
 */
namespace Privobex.AlreFen.Feeds.NuGet.OData
{
    public static class PackageFormatters
    {
        public static readonly IPackageFormatter<AlreFenFeedPackage> Atom = new PackageAtomFormatter<AlreFenFeedPackage>();
        public static readonly IPackageFormatter<AlreFenFeedPackage> Json = new PackageJsonFormatter<AlreFenFeedPackage>();
    }
}
