namespace Privobex.AlreFen.Feeds.Debian;

/// <summary>
/// Thrown when one or more connectors failed while packages were listed; carries what did load.
/// </summary>
public sealed class PartialDebianResultException(string message, IList<DebianPackage> results, List<Exception> exceptions)
    : AggregateException(message, exceptions)
{
    public IList<DebianPackage> Results { get; } = results;
}
