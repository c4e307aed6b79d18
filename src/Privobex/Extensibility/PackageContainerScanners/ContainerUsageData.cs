/*
 * Describes a container that a scanner found on a server; DetailsUrl is null unless a subclass
 * overrides it.
 */
using System;

namespace Privobex.Extensibility.PackageContainerScanners;

public abstract class ContainerUsageData
{
    public abstract string Server { get; }
    public abstract string Name { get; }
    public abstract string ImageId { get; }
    public abstract ContainerState? State { get; }
    public abstract DateTimeOffset? Created { get; }
    public virtual string DetailsUrl => null!;
}
