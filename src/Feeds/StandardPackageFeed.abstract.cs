/*
 * Narrows the generic package feed so that its version rows are FeedPackageVersions_Extended
 * records. Both lookups query the Db context, or a caller-supplied Context, and are scoped to this
 * feed's FeedId.
 */
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds;

public abstract class StandardPackageFeed<TVersion, TConnector> : StandardPackageFeed<FeedPackageVersions_Extended, TVersion, TConnector>
    where TVersion : IPackageVersion<TVersion>, IComparable<TVersion>, IEquatable<TVersion>, IParsable<TVersion>
    where TConnector : Connector
{
    private protected StandardPackageFeed(Data.Tables.Feeds f, Context? externalDbContext = null) : base(f, externalDbContext)
    {
    }

    protected sealed override IEnumerable<FeedPackageVersions_Extended> GetPackageVersions(PackageNameId? packageNameId = null, Context? db = null)
    {
        // With no packageNameId, every name part is passed as null, and
        // FeedPackageVersions_GetPackageVersions decides what that selects.
        return (db ?? Db).FeedPackageVersions_GetPackageVersions(FeedId, packageNameId?.Id, packageNameId?.Type, packageNameId?.Group, packageNameId?.Name);
    }
    protected sealed override FeedPackageVersions_Extended? GetPackageVersion(PackageVersionId packageVersionId, Context? db = null)
    {
        ArgumentNullException.ThrowIfNull(packageVersionId);
        // A null id throws ArgumentNullException before any query runs, and the qualifier is cast
        // to string for the call.
        return (db ?? this.Db).FeedPackageVersions_GetPackageVersion(FeedId, packageVersionId?.Id, packageVersionId?.Name.Type, packageVersionId?.Name.Group, packageVersionId?.Name.Name, packageVersionId?.Version, (string?)packageVersionId.Qualifier);
    }
}
