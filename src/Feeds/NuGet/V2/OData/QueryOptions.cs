/*
 * Rejects a query string that carries an OData system option, meaning a $-prefixed key, outside
 * the supported set, then hands all parsing to NuGetQueryOptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData
{
    public static class QueryOptions
    {
        private static readonly HashSet<string> SupportedSystemQueries = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "$top",
            "$skip",
            "$filter",
            "$orderby",
            "$select",
            "$format",
            "$inlinecount"
        };

        public static NuGetQueryOptions FromQueryString(NameValueCollection queryString)
        {
            if (queryString == null)
                throw new ArgumentNullException(nameof(queryString));

            // Matching is case-insensitive, so "$TOP" passes, and keys without a leading $ are not
            // checked here. Only the first unsupported key is named in the exception.
            var unsupportedQueries = queryString.AllKeys
                .Where(k => k.StartsWith("$"))
                .Where(k => !SupportedSystemQueries.Contains(k));

            if (unsupportedQueries.Any())
                throw new SystemQueryNotSupportedException(unsupportedQueries.First());

            return NuGetQueryOptions.FromQueryString(queryString);
        }
    }
}
