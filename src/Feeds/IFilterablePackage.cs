namespace Privobex.AlreFen.Feeds;

/// <summary>
/// A package that a connector's allow/deny filters can mark. Written from its callers in src/.
/// </summary>
public interface IFilterablePackage
{
    string Name { get; }
    PackageFilterStatus FilterStatus { get; set; }
}
