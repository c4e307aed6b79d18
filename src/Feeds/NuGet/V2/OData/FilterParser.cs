/*
 * Turns OData $filter text into compiled predicates over AlreFenFeedPackageV2 and applies them to
 * package sequences. Each filter string goes through ExpressionBuilder and then a LINQ expression
 * tree, and is compiled once. The result is kept in a SimpleCache keyed by the exact text, so
 * later requests with the same text reuse the delegate until it goes unused long enough to be
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterExpressions;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData
{
    internal static class FilterParser
    {
        /// <summary>
        /// Keys compare the text with ordinal string equality, so "Id eq 'a'" and "id eq 'a'" are
        /// separate entries. A null text hashes to 0.
        /// </summary>
        private readonly struct CacheKey : IEquatable<CacheKey>
        {
            public CacheKey(string filter)
            {
                this.Filter = filter;
            }

            public string Filter { get; }

            public bool Equals(CacheKey other) => this.Filter == other.Filter;
            public override bool Equals(object obj) => obj is CacheKey other && this.Equals(other);
            public override int GetHashCode() => this.Filter?.GetHashCode() ?? 0;
        }

        public static CompiledFilter Compile(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return CompiledFilter.Default;

            // If parsing or building throws, nothing is stored, so the same text is parsed again
            // on the next call.
            return cachedExpressions.GetOrAdd(new CacheKey(filter), BuildFilterDelegate);
        }

        public static IEnumerable<T> ApplyODataFilter<T>(this IEnumerable<T> source, string filter)
            where T : AlreFenFeedPackageV2
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (string.IsNullOrWhiteSpace(filter))
                return source;

            // Compile runs before any enumeration, so a parse error surfaces at this call, while
            // the predicate itself runs lazily. Where sees the source as
            // IEnumerable<AlreFenFeedPackageV2> through covariance, and Cast<T> restores the
            // element type.
            var compiledFilter = Compile(filter);
            return source.Where(compiledFilter.Delegate).Cast<T>();
        }

        private static readonly SimpleCache<CacheKey, CompiledFilter> cachedExpressions = new SimpleCache<CacheKey, CompiledFilter>();
        private static CompiledFilter BuildFilterDelegate(CacheKey key)
        {
            FilterExpression filterExpression = ExpressionBuilder.Parse(key.Filter);

            ParameterExpression parameter = Expression.Parameter(typeof(AlreFenFeedPackageV2));
            var filterExpressionConverted = filterExpression.ConvertToExpression(parameter);
            // A type with no conversion to bool makes Expression.Convert throw here, while
            // building, not while filtering.
            if (filterExpressionConverted.Type != typeof(bool))
                filterExpressionConverted = Expression.Convert(filterExpressionConverted, typeof(bool));

            var outerExpression = Expression.Lambda(filterExpressionConverted, parameter);
            var runtimeFilter = (Func<AlreFenFeedPackageV2, bool>)outerExpression.Compile();

            return new CompiledFilter(filterExpression, runtimeFilter);
        }
    }
}
