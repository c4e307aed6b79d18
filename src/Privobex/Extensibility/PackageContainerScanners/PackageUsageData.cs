/*
 * Describes a package installed on a server, with its feed type; DetailsUrl is null unless a
 * subclass overrides it.
 */
using System;
using Privobex.AlreFen.Feeds;

namespace Privobex.Extensibility.PackageContainerScanners;

public abstract class PackageUsageData
{
    public abstract string Server { get; }
    public abstract string Name { get; }
    public abstract string Version { get; }
    public abstract string GroupId { get; }
    public abstract FeedType Type { get; }
    public abstract DateTimeOffset? Installed { get; }
    public virtual string DetailsUrl => null!;
}
