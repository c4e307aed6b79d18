/*
 * Wraps a NuGet package's property set as a feed package and exposes each named property as a
 * typed getter that reads through GetPropertyValueOrDefault. The latest-version flags come in two
 * layers. The "InFeed" getters read the stored flags through the base lookup. IsLatestVersion and
 * IsAbsoluteLatestVersion prefer internal delegates that a query can set, and fall back to the
 * stored flags when none is set. TryGetProperty is overridden so that lookups by name for the two
 * flags return these query-aware values. Dependencies and Authors are rewrapped in collections
 * whose ToString yields a delimited string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Privobex.NuGet.Packages;
using Privobex.NuGet.Packages.Dependencies;

namespace Privobex.AlreFen.NuGet
{
    /// <summary>
    /// Extension to NuGetPackage which includes additional information only discoverable via NuGet.org OData API.
    /// </summary>
    public class AlreFenFeedPackage : NuGetPackage
    {
        /// <summary>
        /// Copies every property of basePackage into the new instance; basePackage itself is not
        /// kept afterwards.
        /// </summary>
        public AlreFenFeedPackage(NuGetPackage basePackage)
            : base(basePackage.GetAllProperties())
        {
            // Rewraps the base collection so that ToString joins its entries; this property hides
            // the base member of the same name.
            this.Dependencies = new DependencyCollection(base.Dependencies);
            this.Authors = new AuthorCollection(base.Authors);
        }
        /// <summary>
        /// Builds directly from a property list; RemoteFeedPackage uses this constructor to pass a
        /// filtered set.
        /// </summary>
        public AlreFenFeedPackage(IEnumerable<NuGetPackagePropertyInfo> properties)
            : base(properties)
        {
            this.Dependencies = new DependencyCollection(base.Dependencies);
            this.Authors = new AuthorCollection(base.Authors);
        }

        /// <summary>
        /// Gets a value indicating whether the package is the latest version in the feed, ignoring prerelease versions unless all published versions are prereleases.
        /// </summary>
        public bool IsLatestVersionInFeed
        {
            get
            {
                // Calls base.TryGetProperty rather than the override below. The override maps
                // "IsLatestVersion" to IsLatestVersion, which falls back to this getter when no
                // delegate is set, so going through it would recurse without end.
                var property = base.TryGetProperty("IsLatestVersion");
                if (property == null)
                    return false;

                // Both a missing property and a value that is not a bool yield false.
                bool? value = property.Value.PropertyValue as bool?;
                if (value == null)
                    return false;
                return value.GetValueOrDefault();
            }
        }
        /// <summary>
        /// Gets a value indicating whether the package is the absolute latest version in the feed, including prerelease versions.
        /// </summary>
        public bool IsAbsoluteLatestVersionInFeed
        {
            get
            {
                // Uses the base lookup for the same recursion reason as IsLatestVersionInFeed.
                var property = base.TryGetProperty("IsAbsoluteLatestVersion");
                if (property == null)
                    return false;

                bool? value = property.Value.PropertyValue as bool?;
                if (value == null)
                    return false;
                return value.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the package is the latest version with respect to its loaded query. A query may filter on prerelease, version, and platform properties.
        /// </summary>
        public bool IsLatestVersion
        {
            get
            {
                // A delegate set by a query decides the answer; with none, the stored feed flag is
                // returned.
                if (this.QueryIsLatestVersion != null)
                    return this.QueryIsLatestVersion(this);
                else
                    return this.IsLatestVersionInFeed;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the package is the absolute latest version in the feed, including prerelease versions, with respect to its loaded query. A query may filter on prerelease, version, and platform properties.
        /// </summary>
        public bool IsAbsoluteLatestVersion
        {
            get
            {
                if (this.QueryIsAbsoluteLatestVersion != null)
                    return this.QueryIsAbsoluteLatestVersion(this);
                else
                    return this.IsAbsoluteLatestVersionInFeed;
            }
        }

        /// <summary>
        /// Each getter reads the property of the same name; when the property is absent, the result
        /// is whatever GetPropertyValueOrDefault gives for that type.
        /// </summary>
        public string IconUrl { get { return this.GetPropertyValueOrDefault<string>("IconUrl"); } }
        public string LicenseUrl { get { return this.GetPropertyValueOrDefault<string>("LicenseUrl"); } }
        public string ProjectUrl { get { return this.GetPropertyValueOrDefault<string>("ProjectUrl"); } }
        public string ReportAbuseUrl { get { return this.GetPropertyValueOrDefault<string>("ReportAbuseUrl"); } }
        public string GalleryDetailsUrl { get { return this.GetPropertyValueOrDefault<string>("GalleryDetailsUrl"); } }
        public string Language { get { return this.GetPropertyValueOrDefault<string>("Language"); } }
        public int DownloadCount { get { return this.GetPropertyValueOrDefault<int>("DownloadCount"); } }
        public int VersionDownloadCount { get { return this.GetPropertyValueOrDefault<int>("VersionDownloadCount"); } }
        public bool RequireLicenseAcceptance { get { return this.GetPropertyValueOrDefault<bool>("RequireLicenseAcceptance"); } }
        public string ReleaseNotes { get { return this.GetPropertyValueOrDefault<string>("ReleaseNotes"); } }
        public DateTime Published { get { return this.GetPropertyValueOrDefault<DateTime>("Published"); } }
        public DateTime Created { get { return this.GetPropertyValueOrDefault<DateTime>("Created"); } }
        public string PackageHash { get { return this.GetPropertyValueOrDefault<string>("PackageHash"); } }
        public long PackageSize { get { return this.GetPropertyValueOrDefault<long>("PackageSize"); } }
        public string PackageHashAlgorithm { get { return this.GetPropertyValueOrDefault<string>("PackageHashAlgorithm"); } }
        public string Copyright { get { return this.GetPropertyValueOrDefault<string>("Copyright"); } }
        public bool Listed { get { return this.GetPropertyValueOrDefault<bool>("Listed"); } }

        /// <summary>
        /// These are read the same way; RemoteFeedPackage removes IsLocalPackage and IsCached from
        /// remote properties, so remote packages never take those two values from the feed.
        /// </summary>
        public bool IsAlreFenHosted { get { return this.GetPropertyValueOrDefault<bool>("IsAlreFenHosted"); } }
        public bool IsLocalPackage { get { return this.GetPropertyValueOrDefault<bool>("IsLocalPackage"); } }
        public bool IsCached { get { return this.GetPropertyValueOrDefault<bool>("IsCached"); } }
        public string DownloadUrl { get { return this.GetPropertyValueOrDefault<string>("DownloadUrl"); } }
        public bool IsPrerelease { get { return this.GetPropertyValueOrDefault<bool>("IsPrerelease"); } }
        public bool IsProjectPackage { get { return this.GetPropertyValueOrDefault<bool>("IsProjectPackage"); } }
        public bool IsDeployPackage { get { return this.GetPropertyValueOrDefault<bool>("IsDeployPackage"); } }

        public ReadOnlyCollection<PackageDependency> Dependencies { get; private set; }
        public ReadOnlyCollection<string> Authors { get; private set; }

        /// <summary>
        /// Internal hooks that are assigned outside this class; each receives the package itself as
        /// its argument.
        /// </summary>
        internal Func<AlreFenFeedPackage, bool> QueryIsLatestVersion { get; set; }
        internal Func<AlreFenFeedPackage, bool> QueryIsAbsoluteLatestVersion { get; set; }

        /// <summary>
        /// Answers the two version-flag names from the computed properties, so callers that read
        /// properties by name see the query-aware value; every other name goes to the base lookup.
        /// </summary>
        public override NuGetPackagePropertyInfo? TryGetProperty(string propertyName)
        {
            if (propertyName == "IsLatestVersion")
                return new NuGetPackagePropertyInfo(propertyName, this.IsLatestVersion);

            if (propertyName == "IsAbsoluteLatestVersion")
                return new NuGetPackagePropertyInfo(propertyName, this.IsAbsoluteLatestVersion);

            return base.TryGetProperty(propertyName);
        }

        private sealed class DependencyCollection : ReadOnlyCollection<PackageDependency>
        {
            public DependencyCollection(ReadOnlyCollection<PackageDependency> rubbish)
                : base(rubbish)
            {
            }
            public override string ToString()
            {
                // Joins each dependency's "N" format with "|"; an empty collection gives an empty
                // string.
                return string.Join("|", this.Select(d => d.ToString("N")));
            }
        }
        private sealed class AuthorCollection : ReadOnlyCollection<string>
        {
            public AuthorCollection(ReadOnlyCollection<string> rubbish)
                : base(rubbish)
            {
            }
            public override string ToString()
            {
                // Joins authors with ","; for example, ["a","b"] becomes "a,b".
                return string.Join(",", this);
            }
        }
    }
}
