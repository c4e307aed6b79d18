/*
 * Record pairing a CRAN index path with optional ETag, modified and fetched times.
 */
namespace Privobex.AlreFen.Feeds.Cran;

internal sealed record CranIndexPath(string Path, string? ETag = null, DateTime? Modified = null, DateTime? Fetched = null);
