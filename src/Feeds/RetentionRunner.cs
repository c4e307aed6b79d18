/*
 * Applies a feed's retention rules one at a time in sequence-number order, picking the package
 * versions each rule allows and deleting them through the feed, or only logging them in dry run. A
 * rule's optional size trigger decides whether it runs at all. An inclusive trigger measures the
 * whole feed before filtering, and an exclusive one measures only the matched items after
 * filtering. Matches are grouped by name and sorted by version, and the newest KeepVersionCount of
 * each group are spared. The rest are deleted cached first, then prerelease, then oldest first,
 * stopping once the bytes over the trigger are freed. Progress goes to the injected log sink and
 * to StatusMessage, and a free edition or a failed license check forces dry run.
 */
using System.Text.RegularExpressions;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds.Docker;
using Privobex.AlreFen.Licensing;
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Implements ILogSink by forwarding each message to the sink given in the constructor, so the
/// runner's own logging calls reach the caller's sink.
/// </summary>
public sealed class RetentionRunner : ILogSink
{
    private readonly IRetentionFeed feed;
    private readonly ILogSink log;
    /// <summary>
    /// Stored with a rule's delete count in the database, but only after that rule counted at least
    /// one deletion.
    /// </summary>
    private readonly int executionId;
    private string? statusMessage;

    public RetentionRunner(IRetentionFeed feed, ILogSink log, int executionId)
    {
        this.feed = feed;
        this.log = log;
        this.executionId = executionId;
    }

    public event EventHandler? StatusMessageChanged;

    public string? StatusMessage
    {
        get => this.statusMessage;
        private set
        {
            // Only a changed value is stored and raises StatusMessageChanged, so setting the same
            // message twice notifies subscribers once.
            if (this.statusMessage != value)
            {
                this.statusMessage = value;
                this.StatusMessageChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public async Task PerformRetentionAsync(bool dryRun, CancellationToken cancellationToken = default)
    {
        int feedId = this.feed.FeedId;
        this.LogDebug("Checking for feed retention rules...");

        // Each rule is awaited to completion before the next one is deserialized and run, so rules
        // never overlap.
        var retentionRules = DB.FeedRetentionRules_GetRules(feedId).OrderBy(r => r.Sequence_Number).ToList();
        if (retentionRules.Count == 0)
        {
            this.LogDebug("Feed has no retention rules.");
            return; // nothing to do
        }
        else if (retentionRules.Count == 1)
        {
            this.LogDebug("Feed has 1 retention rule.");
        }
        else
        {
            this.LogDebug($"Feed has {retentionRules.Count} retention rules.");
        }

        // Any exception from the license check is treated like an invalid key: retention falls
        // back to dry run instead of failing.
        try
        {
            if (LicensingInformation.IsFreeEditionOrInvalid)
            {
                dryRun = true;
                this.LogWarning("Feed retention is not available in AlreFen Free edition. Running retention in dry run mode...");
            }
        }
        catch
        {
            dryRun = true;
            this.LogWarning("The AlreFen license key is invalid. Running retention in dry run mode...");
        }

        if (dryRun)
        {
            this.LogInformation("Running in dry run mode...");
        }

        foreach (var r in retentionRules)
        {
            this.LogInformation($"Checking rule {r.Sequence_Number}...");

            // The null-forgiving operator assumes every stored rule row carries configuration XML.
            var rule = Persistence.DeserializeFromPersistedObjectXml<FeedRetentionRuleConfiguration>(r.FeedRetention_Configuration!, legacyCompatible: true);
            await this.RunRetentionRuleAsync(rule, r.Sequence_Number, dryRun, cancellationToken);

            this.LogDebug($"Done checking rule {r.Sequence_Number}.");
        }
    }

    private async Task RunRetentionRuleAsync(FeedRetentionRuleConfiguration rule, int sequenceNumber, bool retentionDryRun, CancellationToken cancellationToken)
    {
        long feedSize = 0;

        // Sizes are compared in whole KB after integer division. For example, with a trigger of
        // 500, a feed of 512000 bytes gives 500 KB, and since 500 <= 500 the rule is skipped;
        // 513024 bytes gives 501 KB and the rule runs.
        if (rule.SizeTrigger != null && !rule.SizeExclusive)
        {
            this.LogDebug($"Rule has an inclusive size trigger of {rule.SizeTrigger} KB.");
            this.LogInformation("Calculating feed size...");
            this.StatusMessage = "Calculating feed size...";

            // The measured total is kept in feedSize because it later sets how many bytes must be
            // freed.
            feedSize = await this.feed.GetFeedSizeAsync(cancellationToken);

            this.LogDebug($"Feed size is {feedSize / 1024} KB.");

            if (feedSize / 1024 <= rule.SizeTrigger)
            {
                this.LogInformation("Feed is not taking up enough space to run rule. Skipping...");
                return;
            }
        }

        bool cachedOnly = rule.DeleteCached;
        if (cachedOnly)
        {
            this.LogDebug("Only delete cached packages.");
        }

        bool prereleaseOnly = rule.DeletePrereleaseVersions;
        if (prereleaseOnly)
        {
            this.LogDebug("Only delete prerelease packages.");
        }

        // Each non-blank comma-separated wildcard list becomes a regex; a null or whitespace list
        // leaves the regex null, which turns that filter off.
        Regex? keepRegex = null;
        if (!string.IsNullOrWhiteSpace(rule.KeepPackageIds))
        {
            this.LogDebug("Never delete packages that match " + rule.KeepPackageIds);
            keepRegex = BuildRegex(rule.KeepPackageIds);
        }

        Regex? deleteRegex = null;
        if (!string.IsNullOrWhiteSpace(rule.DeletePackageIds))
        {
            this.LogDebug("Only delete packages that match " + rule.DeletePackageIds);
            deleteRegex = BuildRegex(rule.DeletePackageIds);
        }

        Regex? keepVersionRegex = null;
        if (!string.IsNullOrWhiteSpace(rule.KeepVersions))
        {
            this.LogDebug("Never delete packages that match " + rule.KeepVersions);
            keepVersionRegex = BuildRegex(rule.KeepVersions);
        }

        Regex? deleteVersionRegex = null;
        if (!string.IsNullOrWhiteSpace(rule.DeleteVersions))
        {
            this.LogDebug("Only delete packages that match " + rule.DeleteVersions);
            deleteVersionRegex = BuildRegex(rule.DeleteVersions);
        }

        bool lastUsedCheck = false;
        DateTime keepSinceDate = default;
        if (rule.KeepUsedWithinDays != null)
        {
            // Cutoffs are computed once per rule in UTC and compared with >=, so an item dated
            // exactly at the cutoff is kept.
            keepSinceDate = DateTime.UtcNow.AddDays(-rule.KeepUsedWithinDays.Value);
            lastUsedCheck = true;
            this.LogDebug($"Only delete packages that have not been requested in the last {rule.KeepUsedWithinDays} days (since {keepSinceDate.ToLocalTime()})");
        }

        bool hasUsageCheck = false;
        DateTime keepUsageSince = default;
        if (rule.KeepPackageUsageRemovedDays != null)
        {
            keepUsageSince = DateTime.UtcNow.AddDays(-rule.KeepPackageUsageRemovedDays.Value);
            hasUsageCheck = true;
            this.LogDebug($"Only delete packages that have removed package usage in the last {rule.KeepPackageUsageRemovedDays} days (since {keepUsageSince.ToLocalTime()})");
        }

        // These two consumption checks take effect only when the feed configuration has
        // UseWithProjects set.
        bool activelyConsumedCheck = rule.KeepIfActivelyConsumed;
        bool lastConsumedCheck = false;
        DateTime keepConsumedSince = default;
        if (rule.KeepConsumedWithinDays != null)
        {
            lastConsumedCheck = true;
            keepConsumedSince = DateTime.UtcNow.AddDays(-rule.KeepConsumedWithinDays.Value);
        }

        bool downloadCountCheck = false;
        int minDownloadCount = 0;
        if (rule.TriggerDownloadCount != null)
        {
            minDownloadCount = rule.TriggerDownloadCount.Value;
            downloadCountCheck = true;
            this.LogDebug($"Only delete packages that have been downloaded fewer than {minDownloadCount} times.");
        }

        if (rule.KeepVersionCount != null)
        {
            this.LogDebug($"Never delete the most recent {rule.KeepVersionCount} versions of packages.");
        }

        // Groups are keyed by item Name with the default ordinal comparer, so names differing only
        // in case form separate groups.
        var matchingPackages = new Dictionary<string, List<IRetentionItem>>();
        // The feed must be a Feed instance here; the cast throws for any other IRetentionFeed.
        bool useSca = ((Feed)this.feed).FeedConfig.UseWithProjects;

        this.LogInformation($"Finding packages that match retention rule {sequenceNumber}...");
        this.StatusMessage = $"Finding packages that match retention rule {sequenceNumber}...";
        // The cached and prerelease flags are passed to the enumeration and also checked again
        // below, so any item the feed returns anyway is still filtered.
        await foreach (var v in this.feed.EnumerateItemsAsync(cachedOnly, prereleaseOnly, cancellationToken))
        {
            if (cachedOnly && !v.Cached)
            {
                // skip uncached packages when cache only is set
                continue;
            }

            // Items with a null Version pass the prerelease and both version-regex filters
            // untouched.
            if (v.Version != null && prereleaseOnly && !v.Version.IsPrerelease)
            {
                // skip non-prerelease packages when prerelease only is set
                continue;
            }

            if (keepRegex != null && keepRegex.IsMatch(v.Name))
            {
                // filter out any names that match the keep regex
                continue;
            }

            if (deleteRegex != null && !deleteRegex.IsMatch(v.Name))
            {
                // only update those that mach the delete regex
                continue;
            }

            if (v.Version != null && keepVersionRegex != null && keepVersionRegex.IsMatch(v.Version.ToString()))
            {
                // filter out any versions that match the keep version regex
                continue;
            }

            if (v.Version != null && deleteVersionRegex != null && !deleteVersionRegex.IsMatch(v.Version.ToString()))
            {
                // only update those versions that match the delete version regex
                continue;
            }

            if (lastUsedCheck && (v.LastUsed >= keepSinceDate))
            {
                // skip packages that were recently consumed
                continue;
            }

            if (downloadCountCheck && (v.Downloads >= minDownloadCount))
            {
                // skip packages that have been downloaded a lot
                continue;
            }

            // Active usage always keeps a package; otherwise it is kept if its usage was removed
            // on or after the cutoff.
            if (hasUsageCheck)
            {
                if (v.HasActiveUsage)
                {
                    continue;
                }
                else if (v.UsageRemovedDate >= keepUsageSince)
                {
                    continue;
                }
            }

            if (useSca)
            {
                // skip recently released packages
                if (activelyConsumedCheck && v.HasActiveReleases)
                {
                    continue;
                }

                if (lastConsumedCheck && (v.MostRecentReleaseDate >= keepConsumedSince))
                {
                    continue;
                }
            }

            if (!matchingPackages.TryGetValue(v.Name, out var group))
            {
                group = new List<IRetentionItem>(10);
                matchingPackages.Add(v.Name, group);
            }

            group.Add(v);
        }

        // pare down any matching package groups that don't match the keep version count
        var keepCount = rule.KeepVersionCount ?? 0;
        foreach (var group in matchingPackages.Values)
        {
            // With keepCount 3, a group of 3 or fewer is emptied. A group of 5 is sorted
            // ascending, and its last 3 (newest) are removed, leaving the 2 oldest for deletion.
            // With keepCount 0, groups are only sorted.
            if (keepCount > 0 && group.Count <= keepCount)
            {
                group.Clear();
                continue;
            }

            // Sorting ascending puts null versions first and the newest versions at the end, where
            // RemoveRange trims them.
            group.Sort((a, b) => CompareVersions(a.Version, b.Version));

            if (keepCount > 0 && group.Count >= keepCount)
            {
                group.RemoveRange(group.Count - keepCount, keepCount);
            }
        }

        // From here feedSize holds the total of the matched items rather than the whole feed, and
        // that total drives bytesToDelete below.
        if (rule.SizeTrigger != null && rule.SizeExclusive)
        {
            // get the size of all the packages that will be deleted
            this.LogDebug($"Rule has an exclusive size trigger of {rule.SizeTrigger} KB.");
            this.LogInformation("Calculating size of matching packages...");
            this.StatusMessage = "Calculating size of matching packages...";
            feedSize = matchingPackages.Values.SelectMany(v => v).Sum(v => v.Size);

            this.LogDebug($"Size of matching packages is {feedSize / 1024} KB.");

            if (feedSize / 1024 <= rule.SizeTrigger)
            {
                this.LogInformation("Matching packages are not taking up enough space to run rule. Skipping...");
                return;
            }
        }


        this.LogInformation("Getting count of matching packages...");
        this.StatusMessage = "Getting count of matching packages...";
        int count = matchingPackages.Values.Sum(v => v.Count);
        this.LogDebug($"{count} packages qualify for deletion under this rule.");

        // VersionIndex is the position in the sorted group, so within the same cached and
        // prerelease class the oldest version of every package is deleted before the second-oldest
        // of any. The query is lazy and runs in the foreach below.
        var allMatches = from p in matchingPackages
                         from v in p.Value.Select((v2, i) => new { Id = p.Key, Version = v2, VersionIndex = i })
                         orderby
                         v.Version.Cached descending,
                         v.Version.Version?.IsPrerelease ?? false descending,
                         v.VersionIndex
                         select v;

        this.LogInformation("Deleting matching packages...");
        this.StatusMessage = "Deleting matching packages...";
        if (retentionDryRun)
        {
            this.LogDebug("Dry run mode is set; nothing will actually be deleted.");
        }

        // -1 means no byte limit. With a trigger of 500 KB and a measured 716800 bytes, 716800 -
        // 512000 = 204800 bytes must be freed; a result of zero or less also disables the limit.
        long bytesToDelete = -1;
        if (rule.SizeTrigger != null)
        {
            bytesToDelete = feedSize - (rule.SizeTrigger.Value * 1024);
        }

        long bytesDeleted = 0;
        int deletedCount = 0;
        foreach (var match in allMatches)
        {
            // The limit is checked before an item is added, so the item that crosses it is still
            // deleted and the total can overshoot by one item's size.
            if (bytesToDelete > 0 && bytesDeleted >= bytesToDelete)
            {
                this.LogDebug("Trigger size reached; stopping.");
                break;
            }

            // Counts and bytes grow even in dry run and when a delete throws, so the totals report
            // items selected, not items confirmed removed.
            bytesDeleted += match.Version.Size;
            deletedCount++;
            this.LogDebug($"Deleting {match.Id} {match.Version.Version}...");
            if (!retentionDryRun)
            {
                try
                {
                    await this.feed.DeleteItemAsync(match.Version, cancellationToken);
                }
                catch (Exception ex)
                {
                    // A failed delete is logged as a warning and the loop moves on to the next
                    // match.
                    this.LogWarning($"Could not delete {match.Id} {match.Version.Version}: {ex}");
                }
            }
        }

        // Docker feeds report only a count; other feeds also report the KB total.
        if (this.feed is DockerFeed)
        {
            this.LogInformation($"Deleted {deletedCount} items.");
        }
        else
        {
            this.LogInformation($"Deleted {deletedCount} packages ({bytesDeleted / 1024} KB total).");
        }

        // Dry runs with matches are recorded too, since deletedCount counts selections.
        if (deletedCount > 0)
        {
            DB.FeedRetentionRules_SetLastDeletedExecution(this.feed.FeedId, sequenceNumber, this.executionId, deletedCount);
        }
    }

    public void Log(IMessage message) => this.log.Log(message);

    /// <summary>
    /// Same reference, including both null, compares equal; a null version sorts before any
    /// non-null one.
    /// </summary>
    private static int CompareVersions(PackageVersion? a, PackageVersion? b)
    {
        if (ReferenceEquals(a, b))
        {
            return 0;
        }

        if (a == null)
        {
            return -1;
        }

        if (b == null)
        {
            return 1;
        }

        return a.CompareTo(b);
    }

    /// <summary>
    /// Each trimmed comma-separated term is split on '*', its pieces escaped and joined with ".*",
    /// then anchored as "(^...$)". The terms are alternated inside an atomic group and matched
    /// case-insensitively with culture-invariant rules. For example, "Foo.*,Bar" becomes
    /// (?&gt;(^Foo\..*$)|(^Bar$)). A list of only commas yields "(?&gt;)", which matches every
    /// name.
    /// </summary>
    private static Regex BuildRegex(string filterCsv)
    {
        const string separator = "(^";
        const string joiner = ".*";
        const string separator2 = "$)";

        var terms = from f in filterCsv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    let parts = f.Split('*')
                    select new { original = f, parts } into a
                    select new { a, escaped = from p in a.parts select Regex.Escape(p) } into a
                    select separator + string.Join(joiner, a.escaped) + separator2;

        var pattern = "(?>" + string.Join('|', terms) + ")";
        return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    }
}
