/*
 * Cleans up one feed in two independent ways. It deletes multipart upload part files whose upload
 * id the database no longer lists for the feed, and it applies the feed's retention rules to
 * choose package versions and delete them. PerformRetentionAsync loads the rules in sequence
 * order, sets dry-run mode from configuration and licensing, and passes each rule to
 * RunRetentionRuleAsync. That method filters the packages from EnumeratePackages, groups them by
 * id, protects the newest versions, applies size triggers, and then deletes in priority order
 * through DeletePackageAsync. Subclasses supply the feed size, the package listing, version
 * ordering and deletion. Progress, status and log text leave the class only through its three
 * events, so a host subscribes to them before calling either task.
 */
using System.Collections.Immutable;
using System.Text.RegularExpressions;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Extensions.FileSystems;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Assets;
using Privobex.AlreFen.Licensing;
using Privobex.Serialization;

#nullable enable

namespace Privobex.AlreFen.ScheduledTasks.Feed;

/// <summary>
/// Removes packages based on the feed's retention policies.
/// </summary>
internal abstract class FeedCleanupTaskBase : ILogger, IDisposable
{
    /// <summary>
    /// Null means progress is unknown; otherwise the PercentComplete setter keeps the value within
    /// 0..100.
    /// </summary>
    private int? percentComplete;
    private string? statusMessage;
    /// <summary>
    /// Set at the start of every PerformRetentionAsync call and read by RunRetentionRuleAsync for
    /// each rule, so rules only see the intended mode when run through PerformRetentionAsync.
    /// </summary>
    private bool retentionDryRun;

    protected FeedCleanupTaskBase(AlreFen.Feeds.Feed feed) => this.Feed = feed;

    public event EventHandler<LogMessageEventArgs>? MessageLogged;
    public event EventHandler? PercentCompleteChanged;
    public event EventHandler? StatusMessageChanged;

    public int? PercentComplete
    {
        get => this.percentComplete;
        protected set
        {
            // Clamps to 0..100 and lets null through. For example, -5 becomes 0 and 150 becomes
            // 100. Null stays null because both comparisons are false for null.
            int? normalized = value is < 0 ? 0 : value > 100 ? 100 : value;
            // The event fires only on a real change, so reporting the same value again raises
            // nothing.
            if (this.percentComplete != normalized)
            {
                this.percentComplete = normalized;
                this.OnPercentCompleteChanged(EventArgs.Empty);
            }
        }
    }
    public string? StatusMessage
    {
        get => this.statusMessage;
        protected set
        {
            // Uses ordinal string inequality, so assigning identical text again raises no event.
            if (this.statusMessage != value)
            {
                this.statusMessage = value;
                this.OnStatusMessageChanged(EventArgs.Empty);
            }
        }
    }

    protected AlreFen.Feeds.Feed Feed { get; }

    public async Task DeleteMultipartUploadTempFilesAsync()
    {
        // Only asset feeds stored in a plain directory keep part files under this folder; any
        // other feed returns at once.
        if (this.Feed is not AssetFeed)
            return;
        if (this.Feed.RawFileSystem is not DirectoryFileSystem fs)
            return;

        var mptRoot = Path.Combine(fs.RootDirectory, ".alrefen-multipart-uploads");
        if (!Directory.Exists(mptRoot))
            return;

        // Files whose names don't fit the pattern are ignored. Because the first group is greedy,
        // "abc.def.3.part" gives upload id "abc.def" and part 3. Only the id is used below.
        var uploadPartFiles = Directory.EnumerateFiles(mptRoot, "*.part", SearchOption.TopDirectoryOnly)
            .Select(f => (f, m: UploadPartFileRegex.Match(Path.GetFileName(f))))
            .Where(a => a.m.Success)
            .Select(a => (path: a.f, uploadId: a.m.Groups[1].Value, partNumber: int.Parse(a.m.Groups[2].Value)))
            .ToList();
        if (uploadPartFiles.Count == 0)
            return;

        this.LogInformation("Cleaning up unreferenced upload chunks...");

        // Holds the ids of uploads the database still has for this feed. They are compared
        // case-insensitively, so a file named with different casing still counts as referenced.
        var chunkedUploads = (await DB.ChunkedUploads_GetUploadsAsync(this.Feed.FeedId).ConfigureAwait(false))
            .Select(p => p.Upload_Id).ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var file in uploadPartFiles)
        {
            var (path, uploadId, _) = file;
            if (!chunkedUploads.Contains(uploadId))
            {
                this.LogInformation($"Deleting unreferenced partial download file {Path.GetFileName(path)}...");
                // A failed delete is logged and the loop moves on, so one undeletable file doesn't
                // stop the rest.
                try
                {
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    this.LogError($"Unable to delete: {ex.Message}");
                }
            }
        }

        this.LogInformation("Completed cleaning up unreferenced upload chunks.");
    }

    public async Task PerformRetentionAsync()
    {
        int feedId = this.Feed.FeedId;

        this.LogDebug("Checking for feed retention rules...");
        // Rules run in ascending Sequence_Number. Outside dry run, each rule sees only the
        // packages that earlier rules left behind.
        var rules = DB.FeedRetentionRules_GetRules(feedId).OrderBy(r => r.Sequence_Number).ToList();
        if (rules.Count == 0)
        {
            this.LogDebug("Feed has no retention rules.");
            return;
        }
        else if (rules.Count == 1)
        {
            this.LogDebug("Feed has 1 retention rule.");
        }
        else
        {
            this.LogDebug($"Feed has {rules.Count} retention rules.");
        }

        // Dry run starts from configuration and is forced on when the license lacks retention or
        // when checking the license throws. It can be forced on here but never off.
        this.retentionDryRun = AlreFenConfig.Feeds.RetentionDryRun;
        try
        {
            if (!LicensingInformation.IsRetentionInclused)
            {
                this.retentionDryRun = true;
                this.LogWarning("Feed retention is not available in AlreFen Free edition. Running retention in dry run mode...");
            }
        }
        catch
        {
            this.retentionDryRun = true;
            this.LogWarning("The AlreFen license key is invalid. Running retention in dry run mode...");
        }

        foreach (var rule in rules)
        {
            this.LogInformation($"Checking rule {rule.Sequence_Number}...");
            // Each rule is awaited before the next starts, so rules never overlap.
            await this.RunRetentionRuleAsync(rule);
            this.LogDebug($"Done checking rule {rule.Sequence_Number}.");
        }
    }

    private async Task RunRetentionRuleAsync(FeedRetentionRules_Extended row)
    {
        var rule = Persistence.DeserializeFromPersistedObjectXml<FeedRetentionRuleConfiguration>(row.FeedRetention_Configuration!, legacyCompatible: true);
        long totalSize = 0;

        // An inclusive trigger measures the whole feed before any filtering. SizeTrigger is in KB
        // and the feed size is in bytes. For example, a 10,240,000-byte feed is 10000 KB, so the
        // rule runs against a trigger of 8000 and is skipped against 12000. Integer division
        // truncates, so 1500 bytes counts as 1 KB.
        if (rule.SizeTrigger is long && !rule.SizeExclusive)
        {
            this.LogDebug($"Rule has an inclusive size trigger of {rule.SizeTrigger} KB.");

            this.LogInformation("Calculating feed size...");
            this.StatusMessage = "Calculating feed size...";

            totalSize = this.GetFeedSize();
            this.LogDebug($"Feed size is {totalSize / 1024} KB.");

            if (totalSize / 1024 <= rule.SizeTrigger)
            {
                this.LogInformation("Feed is not taking up enough space to run rule. Skipping...");
                return;
            }
        }

        var cachedOnly = rule.DeleteCached;
        if (cachedOnly)
        {
            this.LogDebug("Only delete cached packages.");
        }

        var prereleaseOnly = rule.DeletePrereleaseVersions;
        if (prereleaseOnly)
        {
            this.LogDebug("Only delete prerelease packages.");
        }

        // A keep pattern excludes every package it matches, and a delete pattern excludes every
        // package it doesn't match. A blank or whitespace setting leaves that filter off.
        Regex? keepId = null;
        if (!string.IsNullOrWhiteSpace(rule.KeepPackageIds))
        {
            this.LogDebug("Never delete packages that match " + rule.KeepPackageIds);
            keepId = BuildRegex(rule.KeepPackageIds);
        }

        Regex? deleteId = null;
        if (!string.IsNullOrWhiteSpace(rule.DeletePackageIds))
        {
            this.LogDebug("Only delete packages that match " + rule.DeletePackageIds);
            deleteId = BuildRegex(rule.DeletePackageIds);
        }

        Regex? keepVersion = null;
        if (!string.IsNullOrWhiteSpace(rule.KeepVersions))
        {
            this.LogDebug("Never delete packages that match " + rule.KeepVersions);
            keepVersion = BuildRegex(rule.KeepVersions);
        }

        Regex? deleteVersion = null;
        if (!string.IsNullOrWhiteSpace(rule.DeleteVersions))
        {
            this.LogDebug("Only delete packages that match " + rule.DeleteVersions);
            deleteVersion = BuildRegex(rule.DeleteVersions);
        }

        bool checkUsageDate = false;
        var usageDate = default(DateTime);
        // The cutoff is the UTC time now minus the given days. With 30, any package whose LastUsed
        // falls within the last 30 days is kept.
        if (rule.KeepUsedWithinDays is int days)
        {
            usageDate = DateTime.UtcNow.AddDays(-days);
            checkUsageDate = true;
            this.LogDebug($"Only delete packages that have not been requested in the last {rule.KeepUsedWithinDays} days (since {usageDate.ToLocalTime()})");
        }

        bool checkConsumedDate = false;
        var consumedDate = default(DateTime);
        if (rule.KeepPackageUsageRemovedDays is int removedUsageDays)
        {
            consumedDate = DateTime.UtcNow.AddDays(-removedUsageDays);
            checkConsumedDate = true;
            this.LogDebug($"Only delete packages that have removed package usage in the last {rule.KeepPackageUsageRemovedDays} days (since {consumedDate.ToLocalTime()})");
        }

        var checkActiveConsumer = rule.KeepIfActivelyConsumed;
        bool checkConsumedSinceDate = false;
        var consumedSinceDate = default(DateTime);
        if (rule.KeepConsumedWithinDays is int consumedDays)
        {
            checkConsumedSinceDate = true;
            consumedSinceDate = DateTime.UtcNow.AddDays(-consumedDays);
        }

        // The download trigger is off unless the rule sets a count; minDownloadCount is only read
        // when useDownloadCounts is true.
        bool useDownloadCounts = false;
        var minDownloadCount = 0;
        if (rule.TriggerDownloadCount is int triggerCount)
        {
            minDownloadCount = triggerCount;
            useDownloadCounts = true;
            this.LogDebug($"Only delete packages that have been downloaded fewer than {minDownloadCount} times.");
        }

        if (rule.KeepVersionCount is int)
        {
            this.LogDebug($"Never delete the most recent {rule.KeepVersionCount} versions of packages.");
        }

        var packagesToDelete = new Dictionary<string, List<TinyPackageVersion>>();
        var idAndVersionInstancePool = new InstancePool<string>();

        bool is5ProjectsEnabled = AlreFenConfig.Feeds.ScaProjectsEnabled;

        this.LogInformation($"Finding packages that match retention rule {row.Sequence_Number}...");
        this.StatusMessage = $"Finding packages that match retention rule {row.Sequence_Number}...";
        // Each test that ends in continue keeps the package, and only packages passing every test
        // reach packagesToDelete. cachedOnly and prereleaseOnly are also given to
        // EnumeratePackages but rechecked here, so the result doesn't depend on how a subclass
        // handles them.
        foreach (var package in this.EnumeratePackages(cachedOnly, prereleaseOnly))
        {
            if (cachedOnly && !package.Cached)
                continue;
            if (prereleaseOnly && !package.Prerelease)
                continue;
            if (keepId != null && keepId.IsMatch(package.Id))
                continue;
            if (deleteId != null && !deleteId.IsMatch(package.Id))
                continue;
            if (keepVersion != null && keepVersion.IsMatch(package.Version))
                continue;
            if (deleteVersion != null && !deleteVersion.IsMatch(package.Version))
                continue;
            if (checkUsageDate && package.LastUsed >= usageDate)
                continue;
            // A package with active usage, or whose usage was removed after the cutoff, is kept. A
            // null HasActiveUsage counts as not active, and a null UsageRemovedDate doesn't keep
            // the package.
            if (checkConsumedDate)
            {
                if (package?.HasActiveUsage == true)
                    continue;

                if (package.UsageRemovedDate is DateTime d && d >= consumedDate)
                    continue;
            }

            // With the projects setting on, both consumer checks use project builds found through
            // the package URLs. With it off, they use the consumer fields of the package itself.
            if (is5ProjectsEnabled)
            {
                if (checkActiveConsumer || checkConsumedSinceDate)
                {
                    var purl = this.GetPUrls(package);
                    // When GetPUrls returns null or an empty collection (the base implementation
                    // returns null), neither consumer check can keep the package.
                    if (purl is { Count: > 0 })
                    {
                        var anyProjectActive = false;
                        var latestAnalyzeDate = default(DateTime);

                        foreach (var p in purl)
                        {
                            foreach (var project in DB.Projects_GetBuildsByPackage(p.PackageType, p.PackageGroupName, p.PackageName, p.PackageVersion))
                            {
                                // An active build counts as consumed now, so it also meets any
                                // consumed-since cutoff. Otherwise the newest LastAnalyzed_Date
                                // across all builds of all URLs is used.
                                if (project.BuildStatus_Code == Domains.BuildStatus.Active)
                                {
                                    anyProjectActive = true;
                                    latestAnalyzeDate = DateTime.UtcNow;
                                }
                                else if (project.LastAnalyzed_Date is DateTime d && d > latestAnalyzeDate)
                                {
                                    latestAnalyzeDate = d;
                                }
                            }
                        }

                        if (checkActiveConsumer && anyProjectActive)
                            continue;
                        if (checkConsumedSinceDate && latestAnalyzeDate >= consumedSinceDate)
                            continue;
                    }
                }
            }
            else
            {
                if (checkActiveConsumer && package.HasActiveFeedConsumer == true)
                    continue;
                if (checkConsumedSinceDate && package.LastConsumedDate is DateTime d && d >= consumedSinceDate)
                    continue;
            }

            // Packages downloaded at least the trigger count are kept. With a trigger of 5, a
            // package with 4 downloads stays eligible.
            if (useDownloadCounts && package.Downloads >= minDownloadCount)
                continue;

            // Groups by package id using the dictionary's default ordinal, case-sensitive
            // comparison, so the keep-count pruning below works per id.
            if (!packagesToDelete.TryGetValue(package.Id, out var versions))
            {
                versions = new List<TinyPackageVersion>(capacity: 10);
                packagesToDelete.Add(package.Id, versions);
            }

            versions.Add(
                new TinyPackageVersion(
                    idAndVersionInstancePool.Intern(package.Version),
                    package.Size,
                    package.Cached,
                    package.Prerelease,
                    package.Downloads,
                    package.Extra
                )
            );
        }

        // Only versions that passed every filter count toward KeepVersionCount; versions already
        // excluded don't use up its slots.
        var keepCount = rule.KeepVersionCount ?? 0;
        foreach (var versions in packagesToDelete.Values)
        {
            // An id with no more matching versions than keepCount loses none. With keepCount 3 and
            // 5 matching versions, the list is sorted with CompareVersions and the last 3 entries
            // are removed, leaving the 2 that sort first as deletable.
            if (keepCount > 0 && versions.Count <= keepCount)
            {
                versions.Clear();
                continue;
            }

            versions.Sort((v1, v2) => this.CompareVersions(v1.Version, v2.Version));

            // if we have KeepCount set to a value > 0, we need to prune off any packages that we want to keep
            if (keepCount > 0 && versions.Count >= keepCount)
                versions.RemoveRange(versions.Count - keepCount, keepCount);
        }

        // An exclusive trigger measures only the packages still marked for deletion after
        // keep-count pruning, using the same KB arithmetic as the inclusive check.
        if (rule.SizeTrigger is long && rule.SizeExclusive)
        {
            this.LogDebug($"Rule has an exclusive size trigger of {rule.SizeTrigger} KB.");

            this.LogInformation("Calculating size of matching packages...");
            this.StatusMessage = "Calculating size of matching packages...";
            totalSize = packagesToDelete.Values.SelectMany(v => v).Sum(v => v.Size);
            this.LogDebug($"Size of matching packages is {totalSize / 1024} KB.");

            if (totalSize / 1024 <= rule.SizeTrigger)
            {
                this.LogInformation("Matching packages are not taking up enough space to run rule. Skipping...");
                return;
            }
        }

        this.LogInformation($"Getting count of matching packages...");
        this.StatusMessage = "Getting count of matching packages...";

        var count = packagesToDelete.Values.Sum(v => v.Count);
        this.LogDebug($"{count} packages qualify for deletion under this rule.");

        // Deletion order puts cached before non-cached, then prerelease before release, then
        // position in each id's sorted list. So, within a group, the first-sorting version of
        // every id comes before the second of any id.
        var orderedPackages = packagesToDelete.SelectMany(p => p.Value.Select((v, i) => new { Key = p.Key, Value = v, VersionIndex = i }))
            .OrderByDescending(v => v.Value.Cached).ThenByDescending(v => v.Value.Prerelease).ThenBy(v => v.VersionIndex)
            .Select(v => new { Key = v.Key, Version = v.Value });

        this.LogInformation("Deleting matching packages...");
        this.StatusMessage = "Deleting matching packages...";

        long sizeDeleted = 0, triggerSize = -1;

        if (this.retentionDryRun)
        {
            this.LogDebug("Dry run mode is set; nothing will actually be deleted.");
        }
        // This is the number of bytes to free so the measured size drops to the trigger. For
        // example, totalSize 10,240,000 with a trigger of 8000 KB gives 10,240,000 - 8,192,000 =
        // 2,048,000. Without a trigger it stays -1 and every ordered package is processed.
        if (rule.SizeTrigger is long sizeTrigger)
        {
            triggerSize = totalSize - (sizeTrigger * 1024);
        }

        var countDeleted = 0;
        foreach (var p in orderedPackages)
        {
            // The check runs before the next package is added, so the package that crosses the
            // target is still deleted and the loop stops on the one after it.
            if (triggerSize > 0 && sizeDeleted >= triggerSize)
            {
                this.LogDebug("Trigger size reached; stopping.");
                break;
            }

            // The counters grow even in dry run, so the final log reports what would have been
            // deleted.
            sizeDeleted += p.Version.Size;
            countDeleted++;

            this.LogDebug($"Deleting {p.Key} {p.Version.Version}...");
            if (!this.retentionDryRun)
            {
                try
                {
                    // A failure is logged as a warning and the remaining packages are still
                    // attempted.
                    await this.DeletePackageAsync(p.Key, p.Version);
                }
                catch (Exception ex)
                {
                    this.LogWarning($"Could not delete {p.Key} {p.Version.Version}: {ex}");
                }
            }
        }

        this.LogInformation($"Deleted {countDeleted} packages ({sizeDeleted / 1024} KB total).");
    }

    /// <summary>
    /// All ILogger output becomes MessageLogged events; with no subscriber the message goes
    /// nowhere.
    /// </summary>
    public void Log(MessageLevel logLevel, string message) => this.OnMessageLogged(new LogMessageEventArgs(logLevel, message));
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void OnMessageLogged(LogMessageEventArgs e) => this.MessageLogged?.Invoke(this, e);
    protected virtual void OnPercentCompleteChanged(EventArgs e) => this.PercentCompleteChanged?.Invoke(this, e);
    protected virtual void OnStatusMessageChanged(EventArgs e) => this.StatusMessageChanged?.Invoke(this, e);
    /// <summary>
    /// The base implementation does nothing; subclasses that hold resources override it.
    /// </summary>
    protected virtual void Dispose(bool disposing) { }
    /// <summary>
    /// The default passes on only the version string. Subclasses that need Size, Extra or the flags
    /// override this overload instead.
    /// </summary>
    protected virtual Task DeletePackageAsync(string id, TinyPackageVersion version) => this.DeletePackageAsync(id, version.Version);
    /// <summary>
    /// The default completes at once, for feed types that have no extra cleanup.
    /// </summary>
    protected internal virtual Task DoFeedSpecificCleanupAsync() => Task.CompletedTask;
    protected abstract long GetFeedSize();
    protected abstract IEnumerable<TinyPackageInfo> EnumeratePackages(bool cachedOnly, bool prereleaseOnly);
    /// <summary>
    /// This comparison drives List.Sort, so it must order versions consistently; it decides which
    /// versions the keep count protects and the per-id deletion order.
    /// </summary>
    protected abstract int CompareVersions(string version1, string version2);
    protected abstract Task DeletePackageAsync(string id, string version);
    protected virtual IReadOnlyCollection<PUrl>? GetPUrls(TinyPackageInfo package) => null;

    /// <summary>
    /// A reduced per-version record kept for packages selected for deletion. Size is summed in
    /// bytes by the size triggers, and Extra is carried unchanged to DeletePackageAsync.
    /// </summary>
    protected sealed class TinyPackageVersion
    {
        public TinyPackageVersion(string version, long size, bool cached, bool prerelease, int downloads, string? extra = null)
        {
            this.Version = version;
            this.Size = size;
            this.Cached = cached;
            this.Prerelease = prerelease;
            this.Downloads = downloads;
            this.Extra = extra;
        }
        public string Version { get; }
        public long Size { get; }
        public int Downloads { get; }
        public bool Cached { get; }
        public bool Prerelease { get; }
        public string? Extra { get; }
    }
    /// <summary>
    /// One package version as reported by EnumeratePackages. Nullable fields mean unknown, and the
    /// retention filters treat null as not active and as having no date.
    /// </summary>
    protected sealed class TinyPackageInfo
    {
        public TinyPackageInfo(
            string id,
            string version,
            DateTime lastUsed,
            long size,
            bool cached,
            bool prerelease,
            int downloads,
            string? extra = null,
            DateTime? usageRemovedDate = null,
            bool? hasActiveUsage = null,
            DateTime? lastConsumedDate = null,
            bool? hasActiveFeedConsumer = null
        )
        {
            this.Id = id;
            this.Version = version;
            this.LastUsed = lastUsed;
            this.Size = size;
            this.Cached = cached;
            this.Prerelease = prerelease;
            this.Downloads = downloads;
            this.Extra = extra;
            this.UsageRemovedDate = usageRemovedDate;
            this.HasActiveUsage = hasActiveUsage;
            this.LastConsumedDate = lastConsumedDate;
            this.HasActiveFeedConsumer = hasActiveFeedConsumer;
        }
        public string Id { get; }
        public string Version { get; }
        public DateTime LastUsed { get; }
        public long Size { get; }
        public int Downloads { get; }
        public bool Cached { get; }
        public bool Prerelease { get; }
        public string? Extra { get; }
        public DateTime? UsageRemovedDate { get; }
        public bool? HasActiveUsage { get; }
        public DateTime? LastConsumedDate { get; }
        public bool? HasActiveFeedConsumer { get; }
    }

    /// <summary>
    /// ExplicitCapture keeps only the named groups "1" and "2". Groups[1] and Groups[2] in
    /// DeleteMultipartUploadTempFilesAsync resolve to them by name.
    /// </summary>
    private static readonly LazyRegex UploadPartFileRegex = new(
        @"^(?'1'.+)\.(?'2'[0-9]+)\.part$",
        RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Turns a rule's filter text into a single regex through the connector helper used by feed
    /// connectors.
    /// </summary>
    private static Regex BuildRegex(string filterCsv) => Feeds.Connector.BuildRegex(filterCsv);
}
