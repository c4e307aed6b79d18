/*
 * Pairs results with error messages; both constructors keep results as given and replace null
 * errors with an empty collection, so Errors is never null.
 */
using System.Collections.Generic;

#nullable enable

namespace Privobex.AlreFen.Feeds;

public sealed class ResultSetWithErrors<T>
{
    public ResultSetWithErrors(IEnumerable<T> results, IReadOnlyCollection<string>? errors)
    {
        this.Results = results;
        this.Errors = errors ?? [];
    }
    public ResultSetWithErrors(IEnumerable<T> results, params string[]? errors)
    {
        this.Results = results;
        this.Errors = errors ?? [];
    }

    public IEnumerable<T> Results { get; }
    public IReadOnlyCollection<string> Errors { get; }
}
