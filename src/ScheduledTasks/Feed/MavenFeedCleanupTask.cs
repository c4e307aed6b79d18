/*
 * Adapts Maven artifact files to the shared cleanup base, where one package is a group, artifact
 * and version triple built from many file rows. Size, dates, cached and download values are
 * aggregated over those files, and deletion splits the combined id back into group and artifact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Maven;
using Privobex.AlreFen.Feeds.NuGet;

namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    internal sealed class MavenFeedCleanupTask : FeedCleanupTaskBase<MavenFeed>
    {
        public MavenFeedCleanupTask(MavenFeed feed)
            : base(feed)
        {
        }

        protected override long GetFeedSize()
        {
            // Sums File_Size over every artifact file in the feed, so a version with several files
            // counts all of them.
            return DB.MavenArtifacts_GetArtifactFiles(this.Feed.FeedId, null, null, null, null, null).Sum(f => f.File_Size);
        }
        protected override IEnumerable<TinyPackageInfo> EnumeratePackages(bool cachedOnly, bool prereleaseOnly)
        {
            // Groups file rows by triple; cachedOnly keeps only groups whose files are all cached,
            // so a group with one uncached file out of three is dropped.
            foreach (var versionGroup in DB.MavenArtifacts_GetArtifactFiles(this.Feed.FeedId, null, null, null, null, null)
                .GroupBy(f => (f.GroupId_Text, f.ArtifactId_Text, f.Version_Text))
                .Where(v => !cachedOnly || v.All(f => f.Cached_Indicator))
                .Where(v => !prereleaseOnly || IsPrerelease(v.Key.Version_Text)))
            {
                // Joins group and artifact with a colon, so "org.example" and "lib" become
                // "org.example:lib"; lastUsed is the latest per-file date, each file using its
                // download date or else its update date.
                yield return new TinyPackageInfo(
                    id: versionGroup.Key.GroupId_Text+":"+ versionGroup.Key.ArtifactId_Text,
                    version: versionGroup.Key.Version_Text,
                    lastUsed: versionGroup.Max(f => f.LastDownloaded_Date ?? f.Updated_Date),
                    size: versionGroup.Sum(f => f.File_Size),
                    cached: versionGroup.All(f => f.Cached_Indicator),
                    prerelease: IsPrerelease(versionGroup.Key.Version_Text),
                    downloads: versionGroup.Sum(f => f.Download_Count));
            }
        }
        protected override int CompareVersions(string version1, string version2)
        {
            var v1 = MavenVersion.Parse(version1);
            var v2 = MavenVersion.Parse(version2);

            return MavenVersion.Compare(v1, v2);
        }
        protected override Task DeletePackageAsync(string id, string version)
        {
            // Splits at most once, so "a:b:c" gives "a" and "b:c"; this reverses the id built in
            // EnumeratePackages when the group contains no colon.
            var parts = id.Split(new[] { ':' }, 2);
            return this.Feed.DeleteArtifactVersionAsync(parts[0], parts[1], version);
        }

        /// <summary>
        /// Counts as prerelease only when the parsed version is a StandardVersion with a non-empty
        /// qualifier; other version kinds count as releases.
        /// </summary>
        private static bool IsPrerelease(string version)
        {
            return !string.IsNullOrEmpty((MavenVersion.Parse(version) as MavenVersion.StandardVersion)?.Qualifier);
        }
    }
}
