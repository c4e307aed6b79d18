/*
 * Compiles OData $orderby text into delegates that chain Enumerable.OrderBy, ThenBy and their
 * descending forms over a sequence. SplitOrderBy cuts the text at top-level commas. Each piece's
 * optional trailing asc or desc picks the direction, and the rest is parsed by ExpressionBuilder
 * into a key selector. Each built delegate is cached per text and element type. One cache holds
 * delegates that start a fresh ordering and the other holds delegates that continue an existing
 * one, because the two begin the call chain differently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterExpressions;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData
{
    internal static class OrderByParser
    {
        /// <summary>
        /// Equality needs both text and type, but the hash uses only the text, so the same text for
        /// two element types shares a bucket and Equals tells them apart. A null text is stored as
        /// empty.
        /// </summary>
        private readonly struct ExpressionKey : IEquatable<ExpressionKey>
        {
            public readonly string Expression;
            public readonly Type Type;

            public ExpressionKey(string expression, Type type)
            {
                this.Expression = expression ?? string.Empty;
                this.Type = type;
            }

            public bool Equals(ExpressionKey other) => this.Expression == other.Expression && this.Type == other.Type;
            public override bool Equals(object obj) => obj is ExpressionKey other && this.Equals(other);
            public override int GetHashCode() => this.Expression.GetHashCode();
        }

        private static readonly SimpleCache<ExpressionKey, Delegate> cachedOrderByDelegates = new SimpleCache<ExpressionKey, Delegate>();
        private static readonly SimpleCache<ExpressionKey, Delegate> cachedThenByDelegates = new SimpleCache<ExpressionKey, Delegate>();

        /// <summary>
        /// Each field holds the open generic definition of the overload without a comparer, taken
        /// from a delegate bound to string, so MakeGenericMethod can later close it over T and the
        /// key type of the parsed expression.
        /// </summary>
        private static readonly MethodInfo OrderByMethod = new Func<IEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>(Enumerable.OrderBy).Method.GetGenericMethodDefinition();
        private static readonly MethodInfo ThenByMethod = new Func<IOrderedEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>(Enumerable.ThenBy).Method.GetGenericMethodDefinition();
        private static readonly MethodInfo OrderByDescendingMethod = new Func<IEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>(Enumerable.OrderByDescending).Method.GetGenericMethodDefinition();
        private static readonly MethodInfo ThenByDescendingMethod = new Func<IOrderedEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>(Enumerable.ThenByDescending).Method.GetGenericMethodDefinition();

        /// <summary>
        /// \G anchors the match at the start index given to Match, so it succeeds only when a
        /// literal opens exactly there. A doubled quote counts as an escaped quote inside the
        /// literal, so 'O''Brien' is one 10-character match.
        /// </summary>
        private static readonly Regex QuotedStringRegex = new Regex(
            @"\G'(''|[^'])*'",
            RegexOptions.Compiled | RegexOptions.ExplicitCapture);

        public static IEnumerable<T> ApplyODataOrderBy<T>(this IEnumerable<T> source, string orderBy)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (string.IsNullOrWhiteSpace(orderBy))
                return source;

            var key = new ExpressionKey(orderBy, typeof(T));
            var orderByDelegate = cachedOrderByDelegates.GetOrAdd(key, k => GenerateOrderingDelegate<T>(k.Expression, false));
            // The compiled lambda returns IOrderedEnumerable<T>, which this cast accepts through
            // delegate return covariance.
            return ((Func<IEnumerable<T>, IEnumerable<T>>)orderByDelegate).Invoke(source);
        }
        public static IOrderedEnumerable<T> ThenApplyODataOrderBy<T>(this IOrderedEnumerable<T> source, string thenBy)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (string.IsNullOrWhiteSpace(thenBy))
                return source;

            var key = new ExpressionKey(thenBy, typeof(T));
            var thenByDelegate = cachedThenByDelegates.GetOrAdd(key, k => GenerateOrderingDelegate<T>(k.Expression, true));
            return ((Func<IOrderedEnumerable<T>, IOrderedEnumerable<T>>)thenByDelegate).Invoke(source);
        }

        private static Delegate GenerateOrderingDelegate<T>(string orderBy, bool startWithThenBy)
        {
            // In ThenBy mode the input is already ordered and seeds body, so even the first item
            // becomes a ThenBy call. Otherwise body stays null until the first item creates the
            // OrderBy call.
            var outerParameter = startWithThenBy
                ? Expression.Parameter(typeof(IOrderedEnumerable<T>))
                : Expression.Parameter(typeof(IEnumerable<T>));

            Expression body = startWithThenBy ? outerParameter : null;
            foreach (var item in SplitOrderBy(orderBy))
            {
                var isDesc = false;
                // A trailing "asc" or "desc" word sets the direction; the text before it is the
                // expression, which may itself contain spaces.
                var itemText = item;
                // For "Id desc" the last space is at index 2, the word is desc and the key text
                // becomes "Id". For "substringof('a', Id)" the last word is "Id)", which is
                // neither keyword, so the whole text stays and the order is ascending.
                int lastSpace = itemText.LastIndexOf(' ');
                if (lastSpace > 0)
                {
                    var direction = itemText.Substring(lastSpace + 1);
                    isDesc = string.Equals(direction, "desc", StringComparison.OrdinalIgnoreCase);
                    if (isDesc || string.Equals(direction, "asc", StringComparison.OrdinalIgnoreCase))
                        itemText = itemText.Substring(0, lastSpace).TrimEnd();
                }

                // An empty item, for example from a trailing comma as in "Id,", fails to parse.
                FilterExpression filterExpression = ExpressionBuilder.Parse(itemText);
                // Each item gets its own parameter and lambda, and the selector's result type
                // becomes the TKey of the generic method.
                var innerParameter = Expression.Parameter(typeof(T));
                var fieldExpression = filterExpression.ConvertToExpression(innerParameter);

                if (body == null)
                {
                    body = Expression.Call(
                        isDesc ? OrderByDescendingMethod.MakeGenericMethod(typeof(T), fieldExpression.Type) : OrderByMethod.MakeGenericMethod(typeof(T), fieldExpression.Type),
                        outerParameter,
                        Expression.Lambda(fieldExpression, innerParameter)
                    );
                }
                else
                {
                    body = Expression.Call(
                        isDesc ? ThenByDescendingMethod.MakeGenericMethod(typeof(T), fieldExpression.Type) : ThenByMethod.MakeGenericMethod(typeof(T), fieldExpression.Type),
                        body,
                        Expression.Lambda(fieldExpression, innerParameter)
                    );
                }
            }

            var outerExpression = Expression.Lambda(body, outerParameter);
            return outerExpression.Compile();
        }

        /// <summary>
        /// Yields trimmed items, splitting only at commas outside parentheses and quoted literals,
        /// so "Id desc,Title" gives "Id desc" and "Title". Text with no top-level comma comes back
        /// as one item.
        /// </summary>
        private static IEnumerable<string> SplitOrderBy(string orderBy)
        {
            if (string.IsNullOrWhiteSpace(orderBy))
                yield break;

            var filter = orderBy.Trim();
            int lastStart = 0;
            int nestingLevel = 0;
            for (int i = 0; i < filter.Length; i++)
            {
                if (nestingLevel == 0 && filter[i] == ',')
                {
                    yield return filter.Substring(lastStart, i - lastStart).Trim();
                    lastStart = i + 1; // 1 is to skip , char
                }
                else if (filter[i] == '\'')
                {
                    var match = QuotedStringRegex.Match(filter, i);
                    if (!match.Success)
                    {
                        // something is wrong with the input, return the rest as is
                        yield return filter.Substring(i).Trim(); // everything left plus the ' char
                        yield break;
                    }
                    else
                    {
                        // This moves i onto the closing quote, and the loop's i++ steps past it,
                        // so commas and parentheses inside the literal never count.
                        i += match.Length - 1;
                    }
                }
                else if (filter[i] == '(')
                {
                    nestingLevel++;
                }
                else if (filter[i] == ')')
                {
                    nestingLevel--;
                }
            }

            // rest of the filter string
            yield return filter.Substring(lastStart, filter.Length - lastStart).Trim();
        }
    }
}
