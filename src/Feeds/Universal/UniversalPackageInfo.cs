/*
 * Describes a universal package in one of three forms. A database row gives a Local instance,
 * whose versions, tags and cached or virtual flags come from one deferred query. A JSON object
 * gives a Remote instance, parsed fully in its constructor. Merged combines two existing instances
 * into one. The private constructor lets only these nested types derive, and they fill the shared
 * properties through their private setters. The static Comparer treats two packages as the same
 * when their name and group match without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Web;
using Privobex.Data;
using Privobex.ExecutionEngine;
using Privobex.UPack;
using Privobex.UPack.Net;

namespace Privobex.AlreFen.Feeds.Universal
{
    public abstract class UniversalPackageInfo
    {
        /// <summary>
        /// Two nulls are equal through the reference check, and one null is never equal to a
        /// non-null. Hashing on Name alone stays consistent with Equals, because equal packages
        /// have names that match ignoring case. Packages that differ only by group land in the same
        /// bucket but still compare unequal.
        /// </summary>
        private sealed class PackageComparer : IEqualityComparer<UniversalPackageInfo>
        {
            public bool Equals(UniversalPackageInfo x, UniversalPackageInfo y)
            {
                if (object.ReferenceEquals(x, y))
                    return true;

                if (x == null || y == null)
                    return false;

                return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.Group, y.Group, StringComparison.OrdinalIgnoreCase);
            }
            public int GetHashCode(UniversalPackageInfo obj)
            {
                if (obj == null)
                    return 0;

                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name);
            }
        }
        /// <summary>
        /// Copies the scalar fields from the row right away and leaves everything that needs every
        /// version row to GetVersionsAndTags.
        /// </summary>
        internal sealed class Local : UniversalPackageInfo
        {
            private readonly int feedId;
            private readonly Lazy<LazyData> versionsAndTags;

            public Local(Data.Tables.UniversalFeedPackageVersions_Extended package)
            {
                var md = new UniversalPackageMetadata(package);

                this.Group = AH.NullIf(package.PackageGroup_Name, string.Empty);
                this.Name = package.Package_Name;
                this.Title = md.Title;
                this.Description = md.Description;
                this.ShortDescription = md.ShortDescription;
                this.LatestVersion = UniversalPackageVersion.Parse(package.Package_Version);
                this.DownloadCount = (int)package.Download_Count;
                this.IconUrl = md.IconUrl;
                this.IsListed = package.Listed_Indicator;
                this.Allow = package.Allow_Indicator;

                this.feedId = package.Feed_Id;
                // The Lazy<T>(Func) constructor uses ExecutionAndPublication by default, so the
                // query runs at most once even when several threads read the properties below.
                this.versionsAndTags = new Lazy<LazyData>(this.GetVersionsAndTags);
            }

            /// <summary>
            /// IsLocal is defined as the negation of IsCached. Reading either of them, or
            /// IsVirtual, Versions or Tags, triggers the database query.
            /// </summary>
            public override bool IsLocal => !IsCached;
            public override bool IsCached => versionsAndTags.Value.IsCached;
            public override bool IsVirtual => versionsAndTags.Value.IsVirtual;
            public override bool IsListed { get; }
            public override bool? Allow { get; }

            public override ReadOnlyCollection<UniversalPackageVersion> Versions => versionsAndTags.Value.Versions;
            public override ReadOnlyCollection<string> Tags => versionsAndTags.Value.Tags;

            /// <summary>
            /// Reads every version row for this feed, group and name. A null group is passed as an
            /// empty string. Versions that fail to parse are left out of the list. Tags from the
            /// manifests of all rows are merged, ignoring case.
            /// </summary>
            private LazyData GetVersionsAndTags()
            {
                var versions = new List<UniversalPackageVersion>();
                var tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                bool isCached = false;
                bool isVirtual = false;
                foreach (var v in Data.DB.Context.Default.Universal_GetPackageVersions(this.feedId, this.Group ?? string.Empty, this.Name))
                {
                    var version = UniversalPackageVersion.TryParse(v.Package_Version);
                    if (version is not null)
                        versions.Add(version);

                    // The cached and virtual flags come only from the row that matches
                    // LatestVersion. If no row matches, both stay false.
                    if (version == this.LatestVersion)
                    {
                        isCached = v.Cached_Indicator;
                        isVirtual = v.Virtual_Indicator;
                    }

                    // Errors while reading a row's manifest are swallowed, for example invalid
                    // JSON or a tag that cannot be cast to a string. That row then adds no more
                    // tags, and the loop goes on with the next row.
                    try
                    {
                        var jobj = (Newtonsoft.Json.Linq.JObject.Load(new Newtonsoft.Json.JsonTextReader(new StreamReader(new MemoryStream(v.Manifest_Bytes, false), PrivobexLib.UTF8Encoding))).Property("tags")?.Value as Newtonsoft.Json.Linq.JArray);
                        if (jobj is not null)
                            tags.UnionWith(jobj.Select(t => (string)t));
                    }
                    catch
                    {
                    }
                }
                // The negated comparison sorts newest first, so a version that compares greater
                // comes before a smaller one.
                versions.Sort((p1, p2) => -p1.CompareTo(p2));

                // Tags come from a HashSet, so their order is not defined.
                return new LazyData(
                    versions: versions.AsReadOnly(),
                    tags: Array.AsReadOnly(tags.ToArray()),
                    isCached: isCached,
                    isVirtual: isVirtual
                );
            }

            /// <summary>
            /// Immutable snapshot of the query results, stored as the single value of the Lazy.
            /// </summary>
            private sealed class LazyData
            {
                public LazyData(ReadOnlyCollection<UniversalPackageVersion> versions, ReadOnlyCollection<string> tags, bool isCached, bool isVirtual)
                {
                    this.Versions = versions;
                    this.Tags = tags;
                    this.IsCached = isCached;
                    this.IsVirtual = isVirtual;
                }

                public ReadOnlyCollection<UniversalPackageVersion> Versions { get; }
                public ReadOnlyCollection<string> Tags { get; }
                public bool IsCached { get; }
                public bool IsVirtual { get; }

            }
        }
        /// <summary>
        /// Built from a JSON object. Missing numbers and flags take defaults, and versions and tags
        /// are cleaned in the constructor.
        /// </summary>
        internal sealed class Remote : UniversalPackageInfo
        {
            public Remote(Newtonsoft.Json.Linq.JObject obj)
            {
                this.Group = AH.NullIf((string)obj.Property("group"), string.Empty);
                this.Name = (string)obj.Property("name");
                this.Title = AH.NullIf((string)obj.Property("title"), string.Empty);
                this.Description = AH.NullIf((string)obj.Property("description"), string.Empty);
                this.ShortDescription = AH.NullIf((string)obj.Property("shortDescription"), string.Empty);

                // TryParse lets LatestVersion be null when the property is missing or invalid. A
                // missing or null "downloads" gives 0.
                this.LatestVersion = UniversalPackageVersion.TryParse((string)obj.Property("latestVersion"));
                this.DownloadCount = (int?)obj.Property("downloads") ?? 0;
                this.IconUrl = AH.NullIf((string)obj.Property("icon"), string.Empty);

                // IsVirtual is true only when the property is literally true. A missing or null
                // value gives false.
                this.IsVirtual = (bool?)obj.Property("isVirtual") == true;

                // Entries that fail to parse are dropped, and the rest are sorted newest first.
                // Without a "versions" array, the list holds only LatestVersion, which may be
                // null.
                if (obj.Property("versions")?.Value is Newtonsoft.Json.Linq.JArray vers)
                {
                    var versions = new List<UniversalPackageVersion>(vers.Count);
                    versions.AddRange(
                        from v in vers.Select(v => new { token = v, parsed = UniversalPackageVersion.TryParse((string)v) })
                        where v.parsed != null
                        orderby v.parsed descending
                        select v.parsed
                    );
                    this.Versions = versions.AsReadOnly();
                }
                else
                {
                    this.Versions = Array.AsReadOnly(new[] { this.LatestVersion });
                }

                // Tags are trimmed, and empty ones are dropped. Duplicates that differ in case
                // collapse to the first spelling, so [" a", "A", ""] gives ["a"]. A missing array
                // gives an empty list.
                if (obj.Property("tags")?.Value is Newtonsoft.Json.Linq.JArray tok)
                    this.Tags = (
                        from t in tok.Select(t => new { token = t, nameOnly = ((string)t)?.Trim() })
                        where !string.IsNullOrEmpty(t.nameOnly)
                        select t.nameOnly
                    ).Distinct(StringComparer.OrdinalIgnoreCase).ToList().AsReadOnly();
                else
                    this.Tags = Array.AsReadOnly(PrivobexLib.EmptyArray<string>());
            }

            /// <summary>
            /// A remote package is never local or cached and is always listed. Allow is null, which
            /// means no decision.
            /// </summary>
            public override bool IsLocal => false;
            public override bool IsCached => false;
            public override bool IsListed => true;
            public override bool? Allow => default;
            public override bool IsVirtual { get; }

            public override ReadOnlyCollection<UniversalPackageVersion> Versions { get; }
            public override ReadOnlyCollection<string> Tags { get; }
        }
        /// <summary>
        /// The descriptive fields come from p1. The latest version is the greater of the two.
        /// Download counts are added, for example 10 and 5 give 15. The flags are ORed, so one side
        /// being true is enough.
        /// </summary>
        internal sealed class Merged : UniversalPackageInfo
        {
            public Merged(UniversalPackageInfo p1, UniversalPackageInfo p2)
            {
                this.Group = p1.Group;
                this.Name = p1.Name;
                this.Title = p1.Title;
                this.Description = p1.Description;
                this.ShortDescription = p1.ShortDescription;
                this.LatestVersion = p1.LatestVersion > p2.LatestVersion ? p1.LatestVersion : p2.LatestVersion;
                this.DownloadCount = p1.DownloadCount + p2.DownloadCount;
                this.IconUrl = p1.IconUrl;

                this.IsLocal = p1.IsLocal || p2.IsLocal;
                this.IsCached = p1.IsCached || p2.IsCached;
                this.IsVirtual = p1.IsVirtual || p2.IsVirtual;
                this.IsListed = p1.IsListed || p2.IsListed;
                // p1 wins unless its value is null. For example, p1 null and p2 false gives false.
                this.Allow = p1.Allow ?? p2.Allow;

                // The versions are joined, deduplicated by the version type's own equality, and
                // ordered newest first.
                this.Versions = Array.AsReadOnly(p1.Versions.Concat(p2.Versions).Distinct().OrderByDescending(v => v).ToArray());
                // Distinct here uses the default case-sensitive string comparison, so "Foo" and
                // "foo" from the two sides both remain.
                this.Tags = Array.AsReadOnly(p1.Tags.Concat(p2.Tags).Distinct().ToArray());
            }

            public override bool IsLocal { get; }
            public override bool IsCached { get; }
            public override bool IsVirtual { get; }
            public override bool IsListed { get; }
            public override bool? Allow { get; }

            public override ReadOnlyCollection<UniversalPackageVersion> Versions { get; }
            public override ReadOnlyCollection<string> Tags { get; }
        }

        private UniversalPackageInfo()
        {
        }

        public string Group { get; private set; }
        public string Name { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string ShortDescription { get; private set; }
        public string IconUrl { get; private set; }
        public UniversalPackageVersion LatestVersion { get; private set; }
        public int DownloadCount { get; private set; }

        public abstract ReadOnlyCollection<UniversalPackageVersion> Versions { get; }
        public abstract ReadOnlyCollection<string> Tags { get; }

        public abstract bool IsLocal { get; }
        public abstract bool IsCached { get; }
        public abstract bool IsVirtual { get; }
        public abstract bool IsListed { get; }
        public abstract bool? Allow { get; }

        internal static readonly IEqualityComparer<UniversalPackageInfo> Comparer = new PackageComparer();
    }
}
