/*
 * Holds one shared Atom formatter and one shared JSON formatter for AlreFenFeedPackage, each
 * created once when the class is first used.
 */
using Privobex.NuGet.Packages;

namespace Privobex.AlreFen.OData
{
    public static class PackageFormatters
    {
        public static readonly IPackageFormatter<Privobex.AlreFen.Packages.AlreFenFeedPackage> Atom = new PackageAtomFormatter<Privobex.AlreFen.Packages.AlreFenFeedPackage>();
        public static readonly IPackageFormatter<Privobex.AlreFen.Packages.AlreFenFeedPackage> Json = new PackageJsonFormatter<Privobex.AlreFen.Packages.AlreFenFeedPackage>();
    }
}
