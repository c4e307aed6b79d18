/*
 * Deserialization shape for npm search results, which keeps each result's package as raw JSON.
 */
namespace Privobex.AlreFen.Feeds.Npm;

using System.Text.Json;

internal sealed class NpmSearchResponse
{
    public required NpmSearchResult[] Objects { get; init; }
}

internal sealed class NpmSearchResult
{
    public required JsonElement Package { get; init; }
}
