using System.Collections.Immutable;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Represents a package returned by <see cref="IFeedQueryLatestEndpoint"/>'s query.
/// </summary>
/// <param name="Package">Contains the package's metadata.</param>
/// <param name="Versions">Names of the versions that match the query. May be empty if the "require exact version" flag was not enabled.</param>
public readonly record struct FeedQueryLatestPackage(IFeedQueryPackage Package, IReadOnlyList<string> Versions);
