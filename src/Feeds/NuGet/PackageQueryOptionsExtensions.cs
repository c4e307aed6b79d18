/*
 * Pulls an exact Id and Version pair from the query options' property values when both are
 * present.
 */
using System;

namespace Privobex.AlreFen.Feeds.NuGet
{
    internal static class PackageQueryOptionsExtensions
    {
        public static Tuple<string, string> TryGetIdVersion(this NuGetQueryOptions options)
        {
            // Fewer than two entries cannot hold both keys. The NuGetQueryOptions constructors
            // build the dictionary case-insensitively.
            if (options.PropertyValues.Count >= 2)
            {
                options.PropertyValues.TryGetValue("Id", out var id);
                if (!string.IsNullOrEmpty(id))
                {
                    options.PropertyValues.TryGetValue("Version", out var version);
                    if (!string.IsNullOrEmpty(version))
                    {
                        return Tuple.Create(id, version);
                    }
                }
            }

            // Null means no usable pair, e.g. only Id was given or a value is empty.
            return null;
        }
    }
}
