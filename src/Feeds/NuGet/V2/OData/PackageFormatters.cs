/*
 * Holds one shared Atom formatter and one shared JSON formatter, both for AlreFenFeedPackageV2.
 */
namespace Privobex.AlreFen.Feeds.NuGet.V2.OData
{
    public static class PackageFormatters
    {
        public static readonly IPackageFormatter<AlreFenFeedPackageV2> Atom = new PackageAtomFormatter<AlreFenFeedPackageV2>();

        public static readonly IPackageFormatter<AlreFenFeedPackageV2> Json = new PackageJsonFormatter<AlreFenFeedPackageV2>();
    }
}
