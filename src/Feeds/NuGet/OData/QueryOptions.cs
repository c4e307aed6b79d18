/*
 * Checks a request's query string before building NuGetQueryOptions. Any key starting with "$"
 * must be one of the listed system options, compared ignoring case; otherwise
 * SystemQueryNotSupportedException is thrown naming the first such key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Privobex.Data;

namespace Privobex.AlreFen.Feeds.NuGet.OData
{
    public static class QueryOptions
    {
        private static readonly HashSet<string> SupportedSystemQueries = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "$top", "$skip", "$filter", "$orderby", "$select", "$format", "$inlinecount"
        };

        public static NuGetQueryOptions FromQueryString(NameValueCollection queryString)
        {
            if (queryString == null)
                throw new ArgumentNullException("queryString");

            // Keys without "$" are not checked here. "$TOP" passes, and "$expand" is rejected.
            var invalidQuery = queryString.AllKeys.Where(k => k.StartsWith("$")).Where(k => !SupportedSystemQueries.Contains(k)).ToArray();
            if (invalidQuery.Any())
                throw new SystemQueryNotSupportedException(invalidQuery.First());

            return NuGetQueryOptions.FromQueryString(queryString);
        }
    }
}
