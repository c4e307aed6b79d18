using Privobex.AlreFen.Feeds;

namespace Privobex.AlreFen.Extensibility.PackageStores;

/// <summary>
/// Defines methods for reading and writing packages within a AlreFen feed.
/// </summary>
[Obsolete("Included only for compatiblity with legacy file system storage configuration. Do not use.", error: true)]
public abstract class PackageStore : IDisposable
{
    /// <summary>
    /// Gets the feed associated with the package store.
    /// </summary>
    public Feed Feed { get; internal set; }

    /// <summary>
    /// Standard dispose pattern: subclasses override Dispose(bool) and the finalizer is suppressed
    /// since cleanup already ran.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// No-op here; derived stores release their resources by overriding this.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }
}
