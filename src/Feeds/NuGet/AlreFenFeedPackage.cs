/*
 * Overlays three computed properties onto a NuGet package's property set. The latest-version flags
 * come from an internal query delegate when one is set, and otherwise from the flags stored with
 * the package. NormalizedVersion is the version's text. Both single lookups through TryGetProperty
 * and full enumeration through GetAllProperties return these computed values, so code that reads
 * properties by name sees the same answer as the typed members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.AlreFen.Feeds.NuGet
{
    public class AlreFenFeedPackage : NuGetPackage
    {
        /// <summary>
        /// Copies every property of the given package. If that package is itself an
        /// AlreFenFeedPackage, the virtual call copies its computed values as they stand at that
        /// moment.
        /// </summary>
        public AlreFenFeedPackage(NuGetPackage basePackage)
            : base(basePackage.GetAllProperties())
        {
        }
        public AlreFenFeedPackage(IEnumerable<NuGetPackagePropertyInfo> properties)
            : base(properties)
        {
        }

        /// <summary>
        /// Goes to base.TryGetProperty on purpose: the override below maps "IsLatestVersion" to
        /// IsLatestVersion, which falls back to this property, so calling the override would
        /// recurse. A missing property or a non-boolean value yields false.
        /// </summary>
        public bool IsLatestVersionInFeed => (base.TryGetProperty("IsLatestVersion")?.PropertyValue as bool?) ?? false;
        public bool IsAbsoluteLatestVersionInFeed => (base.TryGetProperty("IsAbsoluteLatestVersion")?.PropertyValue as bool?) ?? false;

        public bool IsLatestVersion
        {
            get
            {
                return this.QueryIsLatestVersion != null ? this.QueryIsLatestVersion(this) : this.IsLatestVersionInFeed;
            }
        }
        public bool IsAbsoluteLatestVersion
        {
            get
            {
                return this.QueryIsAbsoluteLatestVersion != null ? this.QueryIsAbsoluteLatestVersion(this) : this.IsAbsoluteLatestVersionInFeed;
            }
        }
        public string NormalizedVersion => this.Version.ToString();

        public override NuGetPackagePropertyInfo? TryGetProperty(string propertyName)
        {
            if (propertyName == nameof(this.IsLatestVersion))
            {
                return new NuGetPackagePropertyInfo(propertyName, this.IsLatestVersion);
            }
            else if (propertyName == nameof(this.IsAbsoluteLatestVersion))
            {
                return new NuGetPackagePropertyInfo(propertyName, this.IsAbsoluteLatestVersion);
            }
            else if (propertyName == nameof(this.NormalizedVersion))
            {
                return new NuGetPackagePropertyInfo(propertyName, this.NormalizedVersion);
            }
            else
            {
                return base.TryGetProperty(propertyName);
            }
        }
        /// <summary>
        /// Only names already in the base list are replaced; a computed property whose name the
        /// base list lacks is not added here, though TryGetProperty still returns it.
        /// </summary>
        public override IEnumerable<NuGetPackagePropertyInfo> GetAllProperties()
        {
            return from p in base.GetAllProperties()
                   select p.PropertyName switch
                   {
                       "IsLatestVersion" => new NuGetPackagePropertyInfo(p.PropertyName, this.IsLatestVersion),
                       "IsAbsoluteLatestVersion" => new NuGetPackagePropertyInfo(p.PropertyName, this.IsAbsoluteLatestVersion),
                       "NormalizedVersion" => new NuGetPackagePropertyInfo(p.PropertyName, this.NormalizedVersion),
                       _ => p
                   };
        }

        /// <summary>
        /// When set, this decides IsLatestVersion in place of the stored feed flag, receiving this
        /// package as its argument.
        /// </summary>
        internal Func<AlreFenFeedPackage, bool> QueryIsLatestVersion { get; set; }
        internal Func<AlreFenFeedPackage, bool> QueryIsAbsoluteLatestVersion { get; set; }
    }
}
