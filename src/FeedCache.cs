/*
 * Caches feed rows and dashboard feed info, each behind a LazyCached value created with a
 * two-minute TimeSpan, and serves lookups by id, by name, by active state and by the current
 * user's permissions. An id or name lookup that misses invalidates the feed lookups and reads them
 * once more, so a feed absent from the cached snapshot is searched for in a new build; a feed that
 * does not exist triggers this on every such lookup. Invalidate clears both caches together.
 */
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.Security;
using Privobex.Serialization;

namespace Privobex.AlreFen;

public static class FeedCache
{
    private static readonly LazyCached<FeedLookups> lookups = new(
        CreateFeedLookups,
        TimeSpan.FromMinutes(2)
    );

    private static readonly LazyCached<SortedList<int, DashboardFeeds>> dashboards = new(
        GetDashboardFeeds,
        TimeSpan.FromMinutes(2)
    );

    /// <summary>
    /// True when any cached dashboard feed is both active and flagged with errors; inactive feeds
    /// with errors are ignored.
    /// </summary>
    public static bool UnhealthyFeeds => dashboards.Value.Values.Any(f => (f.Active_Indicator && f.ErrorsDetected_Indicator));

    public static void Invalidate()
    {
        lookups.Invalidate();
        dashboards.Invalidate();
    }
    public static ICollection<Data.Tables.Feeds> GetFeeds(bool includeInactive = false)
    {
        if (includeInactive)
            return lookups.Value.AllFeeds;
        else
            return lookups.Value.ActiveFeeds;
    }
    /// <summary>
    /// The filter runs lazily during enumeration and reads UserContext.Current for each feed; with
    /// no current user every feed is dropped.
    /// </summary>
    public static IEnumerable<Data.Tables.Feeds> GetAuthorizedFeeds(AlreFenSecuredTask task = AlreFenSecuredTask.Feeds_Read, bool includeInactive = false)
    {
        return GetFeeds(includeInactive).Where(f =>
        {
            var account = UserContext.Current;
            if (account == null)
                return false;
            // Each check is scoped to one feed id, so a user may see some feeds and not others.
            var a = new ScopedTask(task, f.Feed_Id);
            return account.CanPerformTask(ref a);
        });
    }

    public static Data.Tables.Feeds? GetFeed(FeedId feedId)
    {
        return GetFeed(feedId.Id);
    }
    public static Data.Tables.Feeds? GetFeed(int feedId)
    {
        if (lookups.Value.IdLookup.TryGetValue(feedId, out Data.Tables.Feeds? f))
            return f;

        // Miss path: drop the cached lookups so the next Value builds them again, then look once
        // more; f stays null if the feed is still absent.
        lookups.Invalidate();
        _ = lookups.Value.IdLookup.TryGetValue(feedId, out f);
        return f;
    }
    public static Data.Tables.Feeds? GetFeed(string feedName)
    {
        // NameLookup compares with OrdinalIgnoreCase, so "Main" and "main" find the same feed.
        if (lookups.Value.NameLookup.TryGetValue(feedName, out Data.Tables.Feeds? f))
            return f;

        lookups.Invalidate();
        _ = lookups.Value.NameLookup.TryGetValue(feedName, out f);
        return f;
    }

    public static DashboardFeeds? GetFeedDashboard(FeedId feedId)
    {
        // Unlike GetFeed, a miss here causes no retry; an unknown id gives null until the
        // dashboards cache is built again.
        dashboards.Value.TryGetValue(feedId.Id, out var f);
        return f;
    }

    public static FeedConfig GetConfig(this DashboardFeeds f)
    {
        // XML that fails to deserialize to FeedConfig gives a default FeedConfig instead of an
        // error.
        if (Persistence.TryDeserializeFromPersistedObjectXml<FeedConfig>(f.FeedConfiguration_Xml, out var config, true))
            return config;
        return new FeedConfig();
    }

    private static FeedLookups CreateFeedLookups()
    {
        return new FeedLookups(DB.Context.Default.Feeds_GetFeeds(true));
    }
    private static SortedList<int, DashboardFeeds> GetDashboardFeeds()
    {
        return DB.Dashboards_GetDashboardInfo(Packages_Count: 1, true).DashboardFeeds.ToSortedList(f => f.Feed_Id);
    }

    /// <summary>
    /// Holds three views built from one snapshot of feed rows: by id, by name, and the active
    /// feeds.
    /// </summary>
    private sealed class FeedLookups
    {
        public SortedList<int, Data.Tables.Feeds> IdLookup { get; } = [];
        private readonly FrozenDictionary<string, Data.Tables.Feeds> nameLookup;

        public FeedLookups(IEnumerable<Data.Tables.Feeds> allFeeds)
        {
            var activeFeedsList = new List<Data.Tables.Feeds>();
            var nameLookupBag = new Dictionary<string, Data.Tables.Feeds>();
            foreach (var feed in allFeeds)
            {
                // Add throws on an exactly repeated name or id, so a duplicate row makes the whole
                // build fail.
                nameLookupBag.Add(feed.Feed_Name, feed);
                IdLookup.Add(feed.Feed_Id, feed);
                if (feed.Active_Indicator)
                    activeFeedsList.Add(feed);
            }

            // Frozen with OrdinalIgnoreCase so name lookups ignore case.
            nameLookup = nameLookupBag.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);
            // The spread copies the list into a new array, which AsImmutableArray wraps without
            // copying it again.
            ActiveFeeds = ImmutableCollectionsMarshal.AsImmutableArray([.. activeFeedsList]);
        }
        public IList<Data.Tables.Feeds> AllFeeds => IdLookup.Values;
        public System.Collections.Immutable.ImmutableArray<Data.Tables.Feeds> ActiveFeeds { get; }
        public FrozenDictionary<string, Data.Tables.Feeds> NameLookup => nameLookup;
    }
}
