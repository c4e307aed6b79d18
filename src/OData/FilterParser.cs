namespace Privobex.AlreFen.OData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Privobex.AlreFen.OData.FilterExpressions;
    using Privobex.AlreFen.Packages;

    /// <summary>
    /// Parses an OData v2.0 Filter string into an IQueryable expression.
    /// </summary>
    internal static class FilterParser
    {
        private static readonly SimpleCache<string, CompiledFilter> cachedExpressions = new SimpleCache<string, CompiledFilter>();

        /// <summary>
        /// Compiles an OData $filter expression.
        /// </summary>
        /// <param name="filter">OData filter.</param>
        /// <returns>Compiled filter expression.</returns>
        public static CompiledFilter Compile(string filter)
        {
            // Blank filters never reach the cache and share one default instance.
            if (string.IsNullOrWhiteSpace(filter))
                return CompiledFilter.Default;

            // The cache is keyed by the exact filter text, so filters that differ only in spacing
            // or case are parsed and compiled separately.
            return cachedExpressions.GetOrAdd(filter, BuildFilterDelegate);
        }
        /// <summary>
        /// Applies an OData $filter expression an AlreFenPackage collection and returns a filtered collection.
        /// </summary>
        /// <typeparam name="T">AlreFenFeedPackage-derived type to filter.</typeparam>
        /// <param name="source">Source collection of T.</param>
        /// <param name="filter">OData filter expression.</param>
        /// <returns>Filtered collection.</returns>
        public static IEnumerable<T> ApplyODataFilter<T>(this IEnumerable<T> source, string filter)
            where T : AlreFenFeedPackage
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (string.IsNullOrWhiteSpace(filter))
                return source;

            var compiledFilter = Compile(filter);
            // The delegate takes AlreFenFeedPackage; IEnumerable<T> covariance lets it filter a
            // sequence of T, and Cast<T> restores the element type.
            return source.Where(compiledFilter.Delegate).Cast<T>();
        }

        private static CompiledFilter BuildFilterDelegate(string filter)
        {
            var expr = ExpressionBuilder.Parse(filter);

            var param = Expression.Parameter(typeof(AlreFenFeedPackage));
            var body = expr.ConvertToExpression(param);
            // Lambda.Compile below is cast to Func<AlreFenFeedPackage, bool>, which only works if
            // the body is exactly bool.
            if (body.Type != typeof(bool))
                body = Expression.Convert(body, typeof(bool));

            var lambda = Expression.Lambda(body, param);

            var filterDelegate = (Func<AlreFenFeedPackage, bool>)lambda.Compile();

            return new CompiledFilter(expr, filterDelegate);
        }
    }
}
