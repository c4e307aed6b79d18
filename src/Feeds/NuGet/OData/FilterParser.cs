/*
 * Turns OData filter text into a compiled predicate over AlreFenFeedPackage and keeps it in a
 * process-wide cache keyed by the text and the legacy versioning flag. Compile parses the text
 * with ExpressionBuilder, builds a lambda over one package parameter, and wraps the compiled
 * delegate in a CompiledFilter. ApplyODataFilter runs that delegate over a sequence with Where.
 */
namespace Privobex.AlreFen.Feeds.NuGet.OData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Privobex.AlreFen.Feeds.NuGet.OData.FilterExpressions;

    /// <summary>
    /// Compiles an OData filter into a delegate expression.
    /// </summary>
    internal static class FilterParser
    {
        private static readonly SimpleCache<CacheKey, CompiledFilter> cachedExpressions = new();

        /// <summary>
        /// Compiles the specified OData filter, caching the result.
        /// </summary>
        public static CompiledFilter Compile(string filter, bool legacyVersioning)
        {
            // Blank filters skip both parsing and the cache, returning the shared always-true
            // filter.
            if (string.IsNullOrWhiteSpace(filter))
                return CompiledFilter.Default;

            // The same text can compile differently with and without legacy versioning, so both
            // parts form the key.
            return cachedExpressions.GetOrAdd(new CacheKey(filter, legacyVersioning), BuildFilterDelegate);
        }

        /// <summary>
        /// Applies the specified OData filter.
        /// </summary>
        public static IEnumerable<T> ApplyODataFilter<T>(this IEnumerable<T> source, string filter, bool legacyVersioning)
            where T : AlreFenFeedPackage
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (string.IsNullOrWhiteSpace(filter))
                return source;

            // The elements were of type T going in, so the Cast after Where always succeeds.
            var compiled = FilterParser.Compile(filter, legacyVersioning);
            // The cast restores T, because the delegate is typed on the AlreFenFeedPackage base.
            return source.Where(compiled.Delegate).Cast<T>();
        }

        private static CompiledFilter BuildFilterDelegate(CacheKey key)
        {
            var expression = ExpressionBuilder.Parse(key.Filter);

            var p = Expression.Parameter(typeof(AlreFenFeedPackage));
            var exp = expression.ConvertToExpression(p, key.UseLegacyVersioning);
            // Converting makes the lambda's body bool so the compiled delegate can be cast to
            // Func<AlreFenFeedPackage, bool> below.
            if (exp.Type != typeof(bool))
            {
                // all filter expressions must return a boolean, so ensure that here
                exp = Expression.Convert(exp, typeof(bool));
            }

            var filterDelegate = (Func<AlreFenFeedPackage, bool>)Expression.Lambda(exp, p).Compile();

            return new CompiledFilter(expression, filterDelegate);
        }

        private readonly struct CacheKey : IEquatable<CacheKey>
        {
            public CacheKey(string filter, bool legacyVersioning)
            {
                this.Filter = filter;
                this.UseLegacyVersioning = legacyVersioning;
            }

            public string Filter { get; }
            public bool UseLegacyVersioning { get; }

            public bool Equals(CacheKey other) => this.UseLegacyVersioning == other.UseLegacyVersioning && this.Filter == other.Filter;
            public override bool Equals(object obj) => obj is CacheKey key && this.Equals(key);
            public override int GetHashCode()
            {
                int hashCode = this.Filter?.GetHashCode() ?? 0;
                // Negating the hash lets the legacy and non-legacy keys of one filter usually land
                // in different buckets. With a hash of 0 both stay 0, and Equals tells them apart.
                if (this.UseLegacyVersioning)
                    hashCode = -hashCode;
                return hashCode;
            }
        }
    }
}
