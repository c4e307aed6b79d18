// Stand-in for the maker's SDK: Privobex.Extensibility.PackageFilters.PackageFilter (written from its callers in src/, which only load it from its persisted XML).
namespace Privobex.Extensibility.PackageFilters;

/// <summary>
/// A filter (persisted as XML with its settings) that a feed applies to the packages it lists.
/// </summary>
public abstract class PackageFilter
{
}
