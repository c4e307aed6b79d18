// Stand-in for the maker's SDK: Privobex.Feeds package identity interface IPackageIdentifier (written from its callers/implementers in src/).
namespace Privobex.Feeds;

/// <summary>Identifies one package version of a feed.</summary>
public interface IPackageIdentifier
{
    string Group { get; }
    string Name { get; }
    object Version { get; }
    bool FromConnector { get; }
    bool LocallyStored { get; }
}
