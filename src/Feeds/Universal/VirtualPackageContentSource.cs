namespace Privobex.AlreFen.Feeds.Universal;

/// <summary>
/// Represents a source of data to include in a virtual package.
/// </summary>
public abstract class VirtualPackageContentSource
{
    /// <summary>
    /// Gets the expected SHA-1 hash of the source data or null if it is not known or not needed.
    /// </summary>
    public abstract string Hash { get; }
    /// <summary>
    /// Gets the absolute URL of the source.
    /// </summary>
    public abstract string Url { get; }
}
