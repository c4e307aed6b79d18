/*
 * Gives connectors whose versions parse into TVersion a shared base, plus a nested base for
 * packages that exist only on the remote feed. Subclasses must supply PUrl; version, name and
 * origin are derived from it and from the connector, and every other member has a fixed or
 * overridable default.
 */
#nullable enable

using Privobex.AlreFen.Data;

namespace Privobex.AlreFen.Feeds;

public abstract class StandardCanonicalConnector<TVersion> : Connector where TVersion : IPackageVersion<TVersion>, IParsable<TVersion>, IEquatable<TVersion>, IComparable<TVersion>
{
    private protected StandardCanonicalConnector(Privobex.AlreFen.Data.Tables.Connectors data)
        : base(data)
    {
    }
    private protected StandardCanonicalConnector(string url, FeedType feedType)
        : base(url, feedType)
    {
    }

    protected abstract class StandardRemotePackage
    {
        public abstract PackageVersionId PUrl { get; }

        protected StandardRemotePackage(Connector connector)
        {
            this.Connector = connector;
        }

        /// <summary>
        /// Always null, matching the fixed Remote package state below.
        /// </summary>
        public IPackageVersionTable? LocalPackageInfo => null;
        public Connector Connector { get; }

        /// <summary>
        /// Re-parses PUrl.Version through PackageVersion&lt;TVersion&gt; on every access, passing
        /// no format provider.
        /// </summary>
        public virtual PackageVersion Version => PackageVersion<TVersion>.Parse(this.PUrl.Version, null);
        public FeedPackageState PackageState => FeedPackageState.Remote;
        public bool? AllowOverride => null;
        public virtual bool Listed => true;

        /// <summary>
        /// All hashes default to null until a subclass overrides them.
        /// </summary>
        public virtual byte[]? MD5 => null;
        public virtual byte[]? SHA1 => null;
        public virtual byte[]? SHA256 => null;
        public virtual byte[]? SHA512 => null;

        public virtual long? Downloads => null;
        public virtual bool Deprecated => false;
        public virtual string? DeprecationReason => null;
        public virtual string? PublishedBy => null;

        /// <summary>
        /// Read from the connector given to the constructor.
        /// </summary>
        public string OriginUrl => this.Connector.ConnectorUrl;
        public virtual string Name => this.PUrl.Name.ToReadableName();
        public virtual FormattedText? Description => null;
        public virtual string? Summary => null;
        public virtual string? IconUrl => null;
    }
}
