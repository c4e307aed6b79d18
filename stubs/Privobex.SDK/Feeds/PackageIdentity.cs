// Stand-in for the maker's SDK: Privobex.Feeds package identity interfaces IPackageIdentifier and IPackage (written from their callers/implementers in src/).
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

/// <summary>A package with named properties.</summary>
public interface IPackage
{
    string Id { get; }
    string Group { get; }
    string Name { get; }
    object Version { get; }
    object GetProperty(string name);
}
