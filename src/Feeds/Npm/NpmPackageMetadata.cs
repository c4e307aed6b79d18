using System.Collections;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Npm;

/// <summary>
/// Contains info about an NPM package, including additional metadata at the current version, the current version, and statistics.
/// </summary>
public sealed class NpmPackageMetadata : NpmPackageBase
{
    /// <summary>
    /// Keyed and ordered by version, so enumerating Values runs from the lowest version to the
    /// highest; TakeWhile depends on that order.
    /// </summary>
    private SortedList<NpmVersion, NpmPackage> allVersions;
    private Lazy<JObject> aggregatedMetadata;
    private ReadOnlyDictionary<string, string> distTags;

    /// <summary>
    /// Shares the sorted version list with the source instance instead of copying it, so both
    /// instances see the same versions and tags come only from the source's fields.
    /// </summary>
    private NpmPackageMetadata( NpmPackageMetadata other, NpmVersion currentVersion )
    {
        this.Name = other.Name;
        this.Scope = other.Scope;
        this.allVersions = other.allVersions;
        this.distTags = other.distTags;

        this.AllVersions = other.AllVersions;
        this.CurrentVersion = currentVersion;

        // Metadata is merged lazily, the first time Metadata is read, and then reused for this
        // instance.
        this.aggregatedMetadata = new( this.AggregateMetadata );

        // Takes the newest package at or below the requested version, so a version that is not in
        // the list falls back to the nearest lower one; if every version is higher, these
        // properties keep their defaults.
        var nativePackage = this.allVersions.Values.TakeWhile( p => p.Version <= currentVersion ).LastOrDefault();
        if ( nativePackage != null )
        {
            this.IsLocal = nativePackage.IsLocal;
            this.IsCached = nativePackage.IsCached;
            this.Published = nativePackage.Published;
            this.PublishedBy = nativePackage.PublishedBy;
            this.DownloadCount = nativePackage.DownloadCount;
        }
    }
    internal NpmPackageMetadata( IEnumerable<NpmPackage> packageVersions, NpmVersion currentVersion, Dictionary<string,string> distTags )
    {
        this.allVersions = [];
        this.AllVersions = new VersionCollection( this.allVersions );
        this.distTags = new ReadOnlyDictionary<string, string>( distTags );

        // Input is sorted first so that, among packages with equal versions, the first in version
        // order is kept and later duplicates are dropped by TryAdd.
        foreach ( var package in packageVersions.OrderBy( p => p.Version ) )
            this.allVersions.TryAdd( package.Version, package );

        // Throws if packageVersions is empty, because First needs at least one package.
        this.Name = this.allVersions.Values.First().Name;
        this.Scope = this.allVersions.Values.First().Scope;
        // With no version requested, the highest available version becomes current.
        if ( currentVersion != null )
        {
            this.CurrentVersion = currentVersion;
        }
        else
        {
            this.CurrentVersion = this.allVersions.Keys.Last();
        }

        this.aggregatedMetadata = new( this.AggregateMetadata );

        // A null currentVersion lets every package through, so the newest package supplies these
        // properties.
        var nativePackage = this.allVersions.Values.TakeWhile( p => currentVersion == null || p.Version <= currentVersion ).LastOrDefault();
        if ( nativePackage != null )
        {
            this.IsLocal = nativePackage.IsLocal;
            this.IsCached = nativePackage.IsCached;
            this.Published = nativePackage.Published;
            this.PublishedBy = nativePackage.PublishedBy;
            this.DownloadCount = nativePackage.DownloadCount;
        }
    }

    /// <summary>
    /// Gets the current version.
    /// </summary>
    public NpmVersion CurrentVersion { get; private set; }
    /// <summary>
    /// Gets a <see cref="VersionCollection"/> containing all avaiable versions.
    /// </summary>
    public VersionCollection AllVersions { get; private set; }
    /// <summary>
    /// Gets aggregated metadata representing all metadata from all available versions up to the current version.
    /// </summary>
    public override JObject Metadata => this.aggregatedMetadata.Value;
    /// <summary>
    /// Gets a dictionary of dist tags and their associated versions.
    /// </summary>
    public IReadOnlyDictionary<string, string> Tags => this.distTags;

    /// <summary>
    /// Creates a copy of this instance representing the provided version.
    /// </summary>
    /// <param name="version">Requested version.</param>
    /// <returns>The current instance if the version already matches or a new instance if it is changed.</returns>
    public NpmPackageMetadata ChangeVersion( NpmVersion version )
    {
        // Returns the same instance when the version is unchanged, so no new merge happens.
        if ( version == this.CurrentVersion )
            return this;
        else
            return new NpmPackageMetadata( this, version );
    }

    /// <summary>
    /// Builds metadata by merging each version's JSON in ascending order up to the current version;
    /// later versions override earlier ones. For versions 1.0.0, 1.1.0 and 2.0.0 with current
    /// 1.1.0, the 2.0.0 metadata is never merged.
    /// </summary>
    private JObject AggregateMetadata()
    {
        var result = new JObject();

        // Arrays are replaced, not combined, so a list such as keywords reflects only the newest
        // version that defines it.
        var mergeOptions = new JsonMergeSettings
        {
            MergeArrayHandling = MergeArrayHandling.Replace
        };

        var targetVersion = this.CurrentVersion;

        // loop through packages until the requested version, copying all their JSON properties into the final metadata
        foreach ( var pkg in this.allVersions.Values.TakeWhile( p => p.Version <= targetVersion ) )
        {
            // "license" and "licenses" exclude each other: when a version declares one, the other
            // inherited from earlier versions is removed so that both never show at once.
            if ( pkg.Metadata.Property( "licenses" ) != null )
                result.Remove( "license" );

            if ( pkg.Metadata.Property( "license" ) != null )
                result.Remove( "licenses" );

            result.Merge( pkg.Metadata, mergeOptions );
        }

        return result;
    }

    /// <summary>
    /// Implements <see cref="IDictionary{TKey, TValue}"/>, <see cref="IList{T}"/> for a collection of NPM versions.
    /// </summary>
    public sealed class VersionCollection : IDictionary<NpmVersion, NpmPackage>, IList<NpmPackage>
    {
        private readonly SortedList<NpmVersion,NpmPackage> allVersions;
        
        internal VersionCollection( SortedList<NpmVersion,NpmPackage> allVersions ) => this.allVersions = allVersions;

        /// <summary>
        /// Gets the specified instance of <see cref="NpmPackage"/> for the specified version.
        /// </summary>
        public NpmPackage this[NpmVersion version] => this.allVersions[version];
        /// <summary>
        /// Gets the count.
        /// </summary>
        public int Count => this.allVersions.Count;

        /// <summary>
        /// Determines if the specified version exists.
        /// </summary>
        /// <param name="version">Version to check.</param>
        /// <returns>True if version exists, otherwise false.</returns>
        public bool Contains( NpmVersion version ) => this.allVersions.ContainsKey( version );
        /// <summary>
        /// Gets the version if it exists.
        /// </summary>
        /// <param name="version">Version to get.</param>
        /// <returns>NPM package metadata for the version if it exists, otherwise null.</returns>
        public NpmPackage TryGetVersion( NpmVersion version )
        {
            this.allVersions.TryGetValue(version, out var package);
            return package;
        }

        bool IDictionary<NpmVersion, NpmPackage>.ContainsKey(NpmVersion key) => this.allVersions.ContainsKey(key);
        ICollection<NpmVersion> IDictionary<NpmVersion, NpmPackage>.Keys => this.allVersions.Keys;
        bool IDictionary<NpmVersion, NpmPackage>.TryGetValue(NpmVersion key, out NpmPackage value) => this.allVersions.TryGetValue(key, out value);
        ICollection<NpmPackage> IDictionary<NpmVersion, NpmPackage>.Values => this.allVersions.Values;
        NpmPackage IDictionary<NpmVersion, NpmPackage>.this[NpmVersion key] 
        { 
            get => this.allVersions[key]; 
            set => throw new NotSupportedException(); 
        }
        bool ICollection<KeyValuePair<NpmVersion, NpmPackage>>.Contains(KeyValuePair<NpmVersion, NpmPackage> item) => this.allVersions.Contains(item);
        void ICollection<KeyValuePair<NpmVersion, NpmPackage>>.CopyTo(KeyValuePair<NpmVersion, NpmPackage>[] array, int arrayIndex) => ((ICollection<KeyValuePair<NpmVersion, NpmPackage>>)this.allVersions).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<NpmVersion, NpmPackage>>.IsReadOnly => true;
        public IEnumerator<NpmPackage> GetEnumerator() => this.allVersions.Values.GetEnumerator();
        IEnumerator<KeyValuePair<NpmVersion, NpmPackage>> IEnumerable<KeyValuePair<NpmVersion, NpmPackage>>.GetEnumerator() => this.allVersions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
        void IDictionary<NpmVersion, NpmPackage>.Add(NpmVersion key, NpmPackage value) => throw new NotSupportedException();
        bool IDictionary<NpmVersion, NpmPackage>.Remove(NpmVersion key) => throw new NotSupportedException();
        void ICollection<KeyValuePair<NpmVersion, NpmPackage>>.Add(KeyValuePair<NpmVersion, NpmPackage> item) => throw new NotSupportedException();
        void ICollection<KeyValuePair<NpmVersion, NpmPackage>>.Clear() => throw new NotSupportedException();
        bool ICollection<KeyValuePair<NpmVersion, NpmPackage>>.Remove(KeyValuePair<NpmVersion, NpmPackage> item) => throw new NotSupportedException();

        /// <summary>
        /// Returns -1 when the package is not in the collection.
        /// </summary>
        int IList<NpmPackage>.IndexOf(NpmPackage item) => this.allVersions.IndexOfValue(item);
        void IList<NpmPackage>.Insert(int index, NpmPackage item) => throw new NotSupportedException();
        void IList<NpmPackage>.RemoveAt(int index) => throw new NotSupportedException();
        NpmPackage IList<NpmPackage>.this[int index] 
        { 
            get => this.allVersions.Values[index];
            set => throw new NotSupportedException();
        }
        void ICollection<NpmPackage>.Add(NpmPackage item) => throw new NotSupportedException();
        void ICollection<NpmPackage>.Clear() => throw new NotSupportedException();
        bool ICollection<NpmPackage>.Contains(NpmPackage item) => this.allVersions.ContainsValue(item);
        void ICollection<NpmPackage>.CopyTo(NpmPackage[] array, int arrayIndex) => this.allVersions.Values.CopyTo(array, arrayIndex);
        bool ICollection<NpmPackage>.IsReadOnly => true;
        bool ICollection<NpmPackage>.Remove(NpmPackage item) => throw new NotSupportedException();
    }
}
