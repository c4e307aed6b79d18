using Privobex.AlreFen.Data;

namespace Privobex.AlreFen.ScheduledTasks.Feed;

// The listing half of BowerFeedCleanupTask: a Bower feed holds only registrations (name -> repository URL)
// in BowerPackages, without versions, sizes or a cache.
internal sealed partial class BowerFeedCleanupTask
{
    /// <summary>
    /// Each registration is one package with an empty version; its hit count stands for downloads and
    /// its last request for the last use (never requested counts as unused).
    /// </summary>
    protected override IEnumerable<TinyPackageInfo> EnumeratePackages(bool cachedOnly, bool prereleaseOnly)
    {
        // Bower registrations are never cached or prerelease, so either filter yields nothing.
        if (cachedOnly || prereleaseOnly)
            return [];

        return DB.BowerPackages_GetPackages(this.Feed.FeedId)
            .Select(p => new TinyPackageInfo(p.Package_Name, string.Empty, p.LastRequested_Date ?? DateTime.MinValue, 0, false, false, p.Hit_Count))
            .ToList();
    }

    protected override Task DeletePackageAsync(string id, string version) => DB.BowerPackages_DeletePackageAsync(this.Feed.FeedId, id);
}
